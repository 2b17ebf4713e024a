/*
 * Gets the item's neighbour in a list, wrapping around at either end.
 */
using System;
using System.Collections.Generic;

public static class ListExt {
	public static T GetNext<T>(this List<T> list, T item) {
		// An item that is not in the list has IndexOf -1. GetNext then returns the first element
		// and GetPrev the last.
		if ((list.IndexOf(item) + 1) >= list.Count) {
			return list[0];
		}

		return list[list.IndexOf(item) + 1];
	}
	
	public static T GetPrev<T>(this List<T> list, T item) {
		if ((list.IndexOf(item) - 1) < 0) {
			return list[list.Count - 1];
		}

		return list[list.IndexOf(item) - 1];
	}
}
