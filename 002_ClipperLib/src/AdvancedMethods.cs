/*
 * Extension helpers: positional dictionary access through a fresh key list built on every call,
 * and Vector3 to Vector2 conversion that drops z.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public static class AdvancedMethods {

	public static KeyValuePair<TKey, TValue> ElementAt<TKey, TValue>(this IDictionary<TKey, TValue> dict, int id)
	{
		// An id outside the key count throws from the list indexer.
		var keys = dict.Keys.ToList();
		return dict.FirstOrDefault(i => i.Key.Equals(keys[id]));
	}
	
	public static int IndexOf<TKey, TValue>(this IDictionary<TKey, TValue> dict, TKey key)
	{
		var keys = dict.Keys.ToList();
		return keys.IndexOf(key);
	}

	public static Vector2 ToVector2(this Vector3 vector)
	{
		return new Vector2(vector.x, vector.y);
	}
}
