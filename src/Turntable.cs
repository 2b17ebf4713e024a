/*
 * Spins its object about the vertical axis at twenty degrees per second.
 */
using UnityEngine;

public class Turntable : MonoBehaviour {

	void Start () {
	
	}
	
	void FixedUpdate () {
        transform.Rotate(0, Time.deltaTime * 20f, 0);
	}
}
