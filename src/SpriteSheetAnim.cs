/*
 * Plays the attached Image's sprites back and forth, showing a new one every speed seconds and
 * resizing the Image to fit it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class SpriteSheetAnim : MonoBehaviour {
    public List<Sprite> sprites;
    public float speed;
    Image image;
    int i = 0;
    bool forward = true;

    void Start() {
        image = GetComponent<Image>();
        StartCoroutine(AnimRoutine());
    }

    IEnumerator AnimRoutine() {
        if (forward) {
            i++;
        } else {
            i--;
        }
        // Direction flips at either end, so four sprites play as indices 1, 2, 3, 2, 1, 0, 1, and
        // so on.
        if (i >= sprites.Count - 1) {
            forward = false;
        }
        if (i == 0) {
            forward = true;
        }
        image.sprite = sprites[i];
        image.SetNativeSize();
        yield return new WaitForSeconds(speed);
        StartCoroutine(AnimRoutine());
    }
}
