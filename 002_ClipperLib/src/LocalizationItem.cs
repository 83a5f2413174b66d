/*
 * Serialized locale group: the locale keys it matches, and whether layouts mirror horizontally.
 */
using UnityEngine;

[System.Serializable]
public class LocalizationItem
{
	public string[] Keys;
	public bool InverseAnchor;
}
