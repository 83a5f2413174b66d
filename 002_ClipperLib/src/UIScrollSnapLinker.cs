/*
 * Links a controller ScrollRect to a ScrollSnapBase on this object. As the controller scrolls
 * vertically, its normalized position is mirrored onto the snap's scroll rect, and past thresholds
 * the snap is switched between a closed, an opened and a blocked page. _isTop picks which scroll
 * direction counts as opening. Mirroring stops while the user drags the snap or while it rests on
 * the opened page. A second snap selecting the blocked page forces this one there too, and an
 * Unrestricted controller does the same.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using UnityEngine.EventSystems;
using Zenject;

[RequireComponent(typeof(ScrollRect))]
public class UIScrollSnapLinker : MonoBehaviour, IBeginDragHandler, IEndDragHandler
{
	[SerializeField] private float _sensitivity = 1;
	[SerializeField] private float _activateSize = 1;
	[SerializeField] private ScrollRect _controllerScrollRect;
	[SerializeField] private bool _isTop = false;
	/// <summary>
	/// Index of the blocked page. Selecting it by hand sends the snap back to the closed page,
	/// while the scroll logic and the second snap can still move there.
	/// </summary>
	[SerializeField] private int _blockManualPageSelect = -1;
	[SerializeField] private int _closedPage = 0;
	[SerializeField] private int _openedPage = 1;
	[SerializeField] private int _startingScreen = 1;
	[SerializeField] private ScrollSnapBase _antiScrollSnap;

	[Inject] private CoroutineManager _coroutineManager;
	[Inject] private OnSharingZoomoutFinishedSignal _onSharingZoomoutFinishedSignal;


	/// <summary>
	/// The page this component last recorded; ChangePage and OnPageSelect compare against it to
	/// ignore repeats.
	/// </summary>
	private int _currentPage;
	private ScrollSnapBase _scrollSnap;
	private float _targetPosition;
	private Coroutine _setPositionCoroutine;
	/// <summary>
	/// Set while the user drags the snap or after it lands on the opened page; while it is set,
	/// UpdateScrollRect moves nothing.
	/// </summary>
	private bool _manualDragEvent;
	/// <summary>
	/// The last controller position acted on. Positions within 0.001 of it are skipped; the
	/// parameterless UpdateScrollRect sets it to infinity so its call is never skipped.
	/// </summary>
	private Vector2 _currentPosition;
	private float _currentValue;
	private float _currentValueWithSpeed;
	private bool _unrestricted;

	private void Awake()
	{
		_scrollSnap = GetComponent<ScrollSnapBase>();
		if (_scrollSnap != null)
		{
			_scrollSnap.StartingScreen = _startingScreen;
		}

		// Overrides the serialized closed page, so it is 1 at runtime, and tracking starts on it.
		_closedPage = 1;
		_currentPage = _closedPage;
	}

	/// <summary>
	/// The listeners that OnDisable removes are added here, so they come back when re-enabled.
	/// </summary>
	private void OnEnable()
	{
		_onSharingZoomoutFinishedSignal.Listen(UpdateScrollRect);
		if (_scrollSnap != null)
		{
			_controllerScrollRect.onValueChanged.AddListener(UpdateScrollRect);
			_scrollSnap.OnSelectionPageChangedEvent.AddListener(OnPageSelect);
			_scrollSnap.OnSelectionChangeStartEvent.AddListener(OnSelectionChangeStartEvent);
			_scrollSnap.OnSelectionChangeEndEvent.AddListener(OnSelectionChangeEndEvent);
		}

		if (_antiScrollSnap != null && _antiScrollSnap.gameObject.activeSelf)
		{
			_antiScrollSnap.OnSelectionPageChangedEvent.AddListener(OnAntiScrollSnapSelectionPageChangedEvent);
		}
	}

	private void OnDisable()
	{
		_onSharingZoomoutFinishedSignal.Unlisten(UpdateScrollRect);
		_controllerScrollRect.onValueChanged.RemoveListener(UpdateScrollRect);
		if (_scrollSnap != null)
		{
			_scrollSnap.OnSelectionPageChangedEvent.RemoveListener(OnPageSelect);
			_scrollSnap.OnSelectionChangeStartEvent.RemoveListener(OnSelectionChangeStartEvent);
			_scrollSnap.OnSelectionChangeEndEvent.RemoveListener(OnSelectionChangeEndEvent);
		}

		if (_antiScrollSnap != null && _antiScrollSnap.gameObject.activeSelf)
		{
			_antiScrollSnap.OnSelectionPageChangedEvent.RemoveListener(OnAntiScrollSnapSelectionPageChangedEvent);
		}
	}

	/// <summary>
	/// When the second snap lands on the blocked page, this snap is forced there as well. When it
	/// leaves while this one is on the blocked page, the controller position is re-read to pick the
	/// page again.
	/// </summary>
	protected void OnAntiScrollSnapSelectionPageChangedEvent(int page)
	{
		if (page == _blockManualPageSelect)
		{
			ChangePage(_blockManualPageSelect, true, true);
		}
		else if (_currentPage == _blockManualPageSelect)
		{
			UpdateScrollRect();
		}
	}

	private void Start()
	{
		// The first update uses y = 1. _currentPosition is still (0,0) here, so the distance check
		// does not skip it.
		UpdateScrollRect(Vector2.up);
	}

	private void OnSelectionChangeStartEvent()
	{
	}

	/// <summary>
	/// Once a transition ends, drag mode clears; unless the snap landed on the opened page, the
	/// controller position decides the page again.
	/// </summary>
	private void OnSelectionChangeEndEvent(int page)
	{
		_manualDragEvent = false;

		if (page != _openedPage)
		{
			UpdateScrollRect();
		}
	}


	/// <summary>
	/// Without force, nothing happens when page equals _currentPage. The snap is told to move only
	/// if its own page differs or the call is forced. With setCurrentPage false, _currentPage keeps
	/// its old value, so the same request can repeat on later updates.
	/// </summary>
	private void ChangePage(int page, bool setCurrentPage = false, bool force = false)
	{
		if (page == _currentPage && force == false)
		{
			return;
		}

		if (setCurrentPage)
		{
			_currentPage = page;
		}

		if (page != _scrollSnap.CurrentPage || force)
		{
			_scrollSnap.ChangePage(page);
		}
	}

	private void OnPageSelect(int page)
	{
		if (page == _currentPage)
		{
			return;
		}

		_manualDragEvent = false;

		_currentPage = page;

		if (page == _blockManualPageSelect)
		{
			ChangePage(_closedPage);
		}
		else if (page == _openedPage)
		{
			_manualDragEvent = true;
		}
	}

	private void UpdateScrollRect()
	{
		_currentPosition = Vector2.positiveInfinity;
		UpdateScrollRect(_controllerScrollRect.normalizedPosition);
	}

	private void UpdateScrollRect(Vector2 position)
	{
		if (_controllerScrollRect.movementType == ScrollRect.MovementType.Unrestricted)
		{
			if (!_unrestricted)
			{
				// Trace from another page: the first call records the blocked page without
				// forcing; the next call finds _currentPage equal to it, forces the change again
				// and sets the flag. Later updates return here with no action until the movement
				// type changes.
				_unrestricted = _currentPage == _blockManualPageSelect;
				ChangePage(_blockManualPageSelect, true, _unrestricted);
			}

			return;
		}

		_unrestricted = false;
		
		// Example: y = 0.8 gives 0.3 for a top linker and 1.3 for a bottom one. The speed value
		// multiplies this by _sensitivity for the activate-size test in CheckPage.
		_currentValue = _isTop ? position.y - 0.5f : 0.5f + position.y;
		_currentValueWithSpeed = _currentValue * _sensitivity;

		// While the second snap shows the blocked page, the values above are refreshed but nothing
		// moves.
		if (_antiScrollSnap != null && _antiScrollSnap.CurrentPage == _blockManualPageSelect && _antiScrollSnap.gameObject.activeSelf)
		{
			return;
		}

		if (Mathf.Abs(Vector2.Distance(_currentPosition, position)) < 0.001f)
			return;

		if (_manualDragEvent)
			return;

		if (_scrollSnap.CurrentPage == _openedPage)
			return;


		// Overscroll past 1 (top) or below 0 (bottom) drives the snap with the clamped value;
		// overscroll the other way only re-checks the page. Example, top linker at y = 0.7 off the
		// opened page: the snap position is clamped to 0.5.
		if (_isTop)
		{
			if (position.y > 1)
			{
				if (_scrollSnap.CurrentPage != _openedPage)
				{
					SetPosition(Mathf.Clamp01(_currentValue));
					CheckPage();
				}
			}
			else if (position.y < 0)
			{
				CheckPage();
			}
			else
			{
				CheckPage();
				if (_scrollSnap.CurrentPage != _openedPage)
				{
					SetPosition(Mathf.Clamp(position.y, 0f, 0.5f));
				}
				else
				{
					SetPosition(Mathf.Clamp01(position.y));
				}
			}
		}
		else
		{
			if (position.y > 1)
			{
				CheckPage();
			}
			else if (position.y < 0)
			{
				if (_scrollSnap.CurrentPage != _openedPage)
				{
					SetPosition(Mathf.Clamp01(_currentValue));
					CheckPage();
				}
			}
			else
			{
				CheckPage();
				if (position.y > 0.5)
				{
					SetPosition(Mathf.Clamp01(position.y));
				}
				else
				{
					if (_scrollSnap.CurrentPage != _openedPage)
					{
						SetPosition(Mathf.Clamp(position.y, 0.5f, 1f));
					}
					else
					{
						SetPosition(Mathf.Clamp01(position.y));
					}
				}
			}
		}

		// Recorded only when the method reaches this point; the early returns leave the old
		// position, so the same position can be processed again later.
		_currentPosition = position;
	}

	/// <summary>
	/// The activate-size test comes first. Top example with _sensitivity 1 and _activateSize 1: a
	/// value of 1 opens through that branch without recording _currentPage. Bottom example with
	/// _activateSize 1: y = 0.4 gives 0.9, which is at most 1, so it opens. Later branches move
	/// back to the closed page once the value crosses 0.5 from the blocked or opened page.
	/// </summary>
	private void CheckPage(bool force = false)
	{
		if (_isTop)
		{
			if (_currentValueWithSpeed >= _activateSize)
			{
				ChangePage(_openedPage, false, force);
			}
			else if (_currentValue <= 0)
			{
				ChangePage(_blockManualPageSelect, true, force);
			}
			else if (_currentValue >= 1)
			{
				ChangePage(_openedPage, true, force);
			}
			else if (_scrollSnap.CurrentPage == _blockManualPageSelect)
			{
				if (_currentValue >= 0.5)
				{
					ChangePage(_closedPage, true, force);
				}
			}
			else if (_scrollSnap.CurrentPage == _openedPage && _currentValue < 0.5)
			{
				ChangePage(_closedPage, true, force);
			}
		}
		else
		{
			if (_currentValueWithSpeed <= _activateSize)
			{
				ChangePage(_openedPage, false, force);
			}
			else if (_currentValue >= 1)
			{
				ChangePage(_blockManualPageSelect, true, force);
			}
			else if (_scrollSnap.CurrentPage == _blockManualPageSelect)
			{
				if (_currentValue <= 0.5)
				{
					ChangePage(_closedPage, true, force);
				}
			}
			else if (_scrollSnap.CurrentPage == _openedPage && _currentValue > 0.5)
			{
				ChangePage(_closedPage, true, force);
			}
		}
	}
	
	private void SetPosition(float position)
	{
		_targetPosition = Mathf.Clamp01(position);

		if (_scrollSnap._lerp)
		{
			SetScrollSnapPosition(_targetPosition);
		}
		else
		{
			SetScrollSnapPosition(_targetPosition);
		}
	}

	private void SetScrollSnapPosition(float position, bool disableLerp = false)
	{
		// Writes the snap's vertical position directly, then sets its lerp target to where the
		// container now sits, so a running lerp aims at the new position.
		_scrollSnap._scroll_rect.verticalNormalizedPosition = position;
		_scrollSnap._lerp_target = _scrollSnap._screensContainer.localPosition;
		// Lerp is switched off only when disableLerp is true; otherwise its state is kept.
		_scrollSnap._lerp &= !disableLerp;
	}

	public void OnBeginDrag(PointerEventData eventData)
	{
		_manualDragEvent = true;
	}

	/// <summary>
	/// Drag mode stays set if the drag ended on the opened page, so mirroring remains stopped
	/// there.
	/// </summary>
	public void OnEndDrag(PointerEventData eventData)
	{
		if (_scrollSnap.CurrentPage != _openedPage)
		{
			_manualDragEvent = false;
		}
	}
}
