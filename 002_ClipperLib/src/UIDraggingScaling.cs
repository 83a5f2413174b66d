/*
 * Scales a UI element with a tween while it is pressed. Pointer down plays the tween forward.
 * Pointer up plays it back unless a drag began; in that case the end of the drag plays it back
 * instead.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Zenject;

[RequireComponent(typeof(UIRectTransformTweenScale))]
public class UIDraggingScaling : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IBeginDragHandler,
	IEndDragHandler
{
	[SerializeField] private UIRectTransformTweenScale _tweener;
	[Inject] private CoroutineManager _coroutineManger;
	
	bool _dragiing;

	public void OnPointerDown(PointerEventData eventData)
	{
		_dragiing = false;
		_tweener.Play(true, _coroutineManger);
	}

	public void OnPointerUp(PointerEventData eventData)
	{
		if(!_dragiing)
			_tweener.Play(false, _coroutineManger);
	}

	public void OnBeginDrag(PointerEventData eventData)
	{
		_dragiing = true;
	}

	public void OnEndDrag(PointerEventData eventData)
	{
		if(_dragiing)
			_tweener.Play(false, _coroutineManger);
	}
}
