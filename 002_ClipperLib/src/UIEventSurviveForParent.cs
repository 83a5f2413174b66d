/*
 * Forwards pointer and drag events that this object receives to the nearest ancestor that handles
 * the same event type, so a child that catches input does not keep it from parents such as scroll
 * views. Each event type has its own switch. The walk up the hierarchy skips components listed in
 * the blacklist array and components of blacklisted types, unless their object is whitelisted. A
 * click is forwarded only if no drag began since the last pointer down.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using System.Linq;

[ExecuteInEditMode]
public class UIEventSurviveForParent : MonoBehaviour, IPointerDownHandler, IPointerClickHandler, IPointerUpHandler,
	IDragHandler, IBeginDragHandler, IEndDragHandler

{
	/// <summary>
	/// Component types that are skipped in ancestors unless the component's GameObject is in the
	/// whitelist array.
	/// </summary>
	static Type[] _blacklistedTypes_IN_PARENTS = { typeof(UnityEngine.UI.Extensions.ScrollRectEx) };


#pragma warning disable 0219



	[Space(5)] public bool _keep_component_on_top = false;
	[SerializeField][Space(15)]
	public GameObject[] _whitelisted_gos;

	[SerializeField]
	public Component[] _blacklisted_Components_IN_PARENTS;




	public bool _propagate_Drag = true;
	public bool _propagate_BeginDrag = true;
	public bool _propagate_EndDrag = true;


	[Space(5)] public bool _propagate_PointerDown = true;
	public bool _propagate_PointerUp = true;
	public bool _propagate_PointerClick = true;



	/// <summary>
	/// Set on pointer down and cleared on begin drag, so a press that turned into a drag is not
	/// forwarded as a click.
	/// </summary>
	private bool _currentClick = true;



	#region Region_PropagateToParent

	public void OnBeginDrag(PointerEventData eventData)
	{
		_currentClick = false;
		if (!_propagate_BeginDrag)
			return;
		// The ancestor gets OnInitializePotentialDrag before OnBeginDrag, the order the event
		// system uses for the object it drags.
		Handle_onSomeParent<IInitializePotentialDragHandler>(parent => parent.OnInitializePotentialDrag(eventData));
		Handle_onSomeParent<IBeginDragHandler>(parent => parent.OnBeginDrag(eventData));
	}


	public void OnDrag(PointerEventData eventData)
	{
		if (!_propagate_Drag)
			return;
		Handle_onSomeParent<IDragHandler>(parent => parent.OnDrag(eventData));
	}

	public void OnEndDrag(PointerEventData eventData)
	{
		if (!_propagate_EndDrag)
			return;
		Handle_onSomeParent<IEndDragHandler>(parent => parent.OnEndDrag(eventData));
	}

	public void OnPointerDown(PointerEventData eventData)
	{
		_currentClick = true;
		if (!_propagate_PointerDown)
			return;
		Handle_onSomeParent<IPointerDownHandler>(parent => parent.OnPointerDown(eventData));
	}


	public void OnPointerUp(PointerEventData eventData)
	{
		if (!_propagate_PointerUp)
			return;
		Handle_onSomeParent<IPointerUpHandler>(parent => parent.OnPointerUp(eventData));
	}


	public void OnPointerClick(PointerEventData eventData)
	{
		if (!_propagate_PointerClick || !_currentClick)
			return;
		Handle_onSomeParent<IPointerClickHandler>(parent => parent.OnPointerClick(eventData));
	}


	void Handle_onSomeParent<T>(System.Action<T> action) where T : IEventSystemHandler
	{
		// The search starts at the direct parent, so components on this object itself are never
		// called. On each level every matching component gets the action, and the walk stops after
		// the first level where any did. Example: if the parent has no IDragHandler and the
		// grandparent has two, both of the grandparent's handlers run and nothing higher is
		// reached.
		var parent = transform.parent;

		bool _handlerFound = false;

		while (parent != null)
		{
			var comps = parent.GetComponents<Component>();
			foreach (var comp in comps)
			{
				// A component matches by the interface's full name through reflection, so it
				// qualifies only if its type implements T.
				if (comp.GetType().GetInterface(typeof(T).ToString()) == null)
					continue;

				//Checking if is not on blacklist
				if (_blacklisted_Components_IN_PARENTS.Any(c => c == comp))
					continue;
				// The whitelist overrides only the type blacklist; the per-component blacklist
				// checked above still applies.
				if (_whitelisted_gos.Any(whiteGO => whiteGO == comp.gameObject) == false && //If is on whitelist dont check
				    _blacklistedTypes_IN_PARENTS.Any(black => black == comp.GetType()))
				{
					continue;
				}

				action((T) (IEventSystemHandler) comp);
				_handlerFound = true;
			}

			if (_handlerFound) break;

			parent = parent.parent;
		}
	}

	#endregion

	/// <summary>
	/// Returns true only when every propagate flag is off.
	/// </summary>
	bool isBlockingAll()
	{
		if (_propagate_Drag)
			return false;
		if (_propagate_BeginDrag)
			return false;
		if (_propagate_EndDrag)
			return false;
		if (_propagate_PointerDown)
			return false;
		if (_propagate_PointerUp)
			return false;
		if (_propagate_PointerClick)
			return false;
		return true;
	}
}
