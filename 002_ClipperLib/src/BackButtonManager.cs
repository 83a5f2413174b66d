/*
 * Routes back presses, from the Escape key or from UI buttons, to a stack of handlers in which
 * only the top one is live. Each handler has an owner object and a press count. A press takes the
 * handler off the stack and opens a one-second window. The handler runs once enough presses
 * arrive; otherwise it goes back on the stack. A handler that runs is used up, so its owner must
 * add it again to handle another press.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Zenject;

public class BackButtonManager : ITickable
{
    /// <summary>
    /// One handler: its action, the number of presses it needs within the window, and the owner
    /// used to match it.
    /// </summary>
    private class ActionModel
    {
        public Action Action;
        public int Count;
        public object Obj;

        public ActionModel(Action action, int count, object obj)
        {
            Action = action;
            Count = count;
            Obj = obj;
        }
    }

    [Inject]
    protected CoroutineManager _coroutineManager;

    private Stack<ActionModel> _actions = new Stack<ActionModel>();
    private ActionModel _currentAction;
    private int _currentCountClicks;
    private float _currentTimeot;
    private Coroutine _currentCoroutine;

    public void AddAction(Action callback, object obj, int count = 1)
    {
        // Only the top handler is compared, so the same owner can appear deeper in the stack more
        // than once.
        if (!HasAction(obj))
        {
            // Any press sequence in progress is cancelled and its handler put back before the new
            // one goes on top.
            StopCheckClickCoroutine(false);
            _actions.Push(new ActionModel(callback, count, obj));
        }
    }

    public bool HasAction(object obj)
    {
        return _actions.Count > 0 && _actions.Peek().Obj == obj;
    }

    public void RemoveAction(object obj)
    {
        // The bottom handler is never popped, so one always remains to receive presses.
        if (_actions.Count > 1 && _actions.Peek().Obj == obj)
        {
            _actions.Pop();
        }
    }

    public void OnClick(object obj)
    {
        // A press sequence in progress has taken its action off the stack, so later presses of the
        // same owner's button are matched against it.
        if (_currentAction != null ? _currentAction.Obj == obj : _actions.Count > 0 && _actions.Peek().Obj == obj)
        {
            CkeckClick();
        }
    }

    private void OnAction()
    {
        if (_currentAction != null)
        {
            // Cleared first, so an action that adds a handler of its own is not pushed back.
            var action = _currentAction.Action;
            _currentAction = null;
            _currentCountClicks = 0;
            action();
        }
    }

    void CkeckClick()
    {
        // Escape presses from Tick skip the owner check that OnClick applies.
        if (_actions.Count > 0 || _currentAction != null)
        {
            if (_currentAction == null)
            {
                _currentAction = _actions.Pop();
            }
            _currentCountClicks++;
            if (_currentCoroutine == null)
            {
                // A one-press action runs to the end inside StartCoroutine; its handle is kept only
                // while the action still waits for presses.
                var coroutine = _coroutineManager.StartCoroutine(CheckClickCoroutine());
                if (_currentAction != null)
                {
                    _currentCoroutine = coroutine;
                }
            }
            else if (_currentCountClicks >= _currentAction.Count)
            {
                StopCheckClickCoroutine(true);
            }
        }
    }

    public void Tick()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            CkeckClick();
        }
    }

    protected virtual void StopCheckClickCoroutine(bool action = false)
    {
        if (_currentCoroutine != null)
        {
            _coroutineManager.StopCoroutine(_currentCoroutine);
            _currentCoroutine = null;
        }

        if (action)
        {
            OnAction();
        }
        else if (_currentAction != null)
        {
            _actions.Push(_currentAction);
            _currentAction = null;
            _currentCountClicks = 0;
        }
    }

    protected virtual IEnumerator CheckClickCoroutine()
    {
        // With Count 1 the first press already meets the count, so the action runs with no wait.
        if (_currentCountClicks < _currentAction.Count)
        {
            yield return new WaitForSeconds(1);

            if (_currentCountClicks >= _currentAction.Count)
            {
                OnAction();
            }
            else
            {
                // Too few presses came within the second, so the handler goes back on the stack
                // with its count reset.
                _actions.Push(_currentAction);
                _currentAction = null;
                _currentCountClicks = 0;
            }
        }
        else
        {
            OnAction();
        }

        _currentCoroutine = null;
    }
}
