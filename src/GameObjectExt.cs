/*
 * Gives the object and its active children, at every depth, one layer.
 */
using UnityEngine;

public static class GameObjectExt {
	public static void SetLayerRecursively( this GameObject go,  int layer ) {
		foreach ( Transform child in go.GetComponentsInChildren<Transform>() )
		{
			child.gameObject.layer = layer;
		}
	}
}
