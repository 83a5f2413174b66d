/*
 * Scrolls the ScrollRect every frame, lowering both normalized coordinates by the speed per
 * second, which moves the view toward the bottom-left.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(ScrollRect))]
public class UIAutoScroller : MonoBehaviour
{
	[SerializeField]
	private float _speed = 0f;
	private ScrollRect _scrollRect;

	private void Awake()
	{
		_scrollRect = GetComponent<ScrollRect>();
	}

	private void Update()
	{
		_scrollRect.normalizedPosition -= Vector2.one * _speed * Time.deltaTime;
	}
}
