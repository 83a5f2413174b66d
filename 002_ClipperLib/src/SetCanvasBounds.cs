/*
 * When the dependency container initializes it, this fits every listed panel's anchors to the
 * screen safe area given by ScreenManager.
 */
using System.Collections.Generic;
using UnityEngine;
using Zenject;

public class SetCanvasBounds : MonoBehaviour, IInitializable
{
	[SerializeField]
	private RectTransform canvas = null;

	[SerializeField]
	private List<RectTransform> panels;

	public void Initialize()
	{
		var safeArea = ScreenManager.GetSafeArea();
		ApplySafeArea(safeArea);
	}

	void ApplySafeArea(Rect area)
	{
		var anchorMin = area.position;
		var anchorMax = area.position + area.size;
		// Dividing pixels by screen size gives 0–1 anchors; for example, a safe area from y=100 to
		// 2300 on a 2400-pixel screen anchors at about 0.042 to 0.958.
		anchorMin.x /= Screen.width;
		anchorMin.y /= Screen.height;
		anchorMax.x /= Screen.width;
		anchorMax.y /= Screen.height;

		foreach (var item in panels)
		{
			item.anchorMin = anchorMin;
			item.anchorMax = anchorMax;
		}
	}
}
