/*
 * Ties a parallax effect to the dance character. EnableAnim points ParallaxMovement at the
 * character and enables both components, DisableAnim disables them and drops the character, and
 * while enabled, Update reads the character's viewport position each frame.
 */
using UnityEngine;

public class BrushTimeBackgroundAnim : MonoBehaviour {
	public ParallaxMovement parallaxMovement;
	public Camera characterCam;
	public RectTransform background;
	public GameObject character;
	private Vector3 pos;
	[Range(0.5f, 1)]
	public float posThreshold = 0.5f;

	void Update () {
		pos = characterCam.WorldToViewportPoint(character.transform.position);
		if(pos.x > posThreshold) {
		}
		else if(pos.x < (1 - posThreshold)) {
		}
	}

	public void EnableAnim(GameObject character) {
		parallaxMovement.target = character.transform;
		parallaxMovement.enabled = true;
		this.character = character;
		enabled = true;
	}

	public void DisableAnim() {
		parallaxMovement.enabled = false;
		enabled = false;
		character = null;
	}
}
