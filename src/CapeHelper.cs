/*
 * Holds an assignable cape object reference; enabling the component does nothing.
 */
using UnityEngine;

public class CapeHelper : MonoBehaviour {
    public GameObject capeObject;

    void OnEnable() {
    }
}
