// Stand-in for Zenject's old-style signals (namespace Zenject): Signal<TDerived[, P1..P4]> declared with
// DiContainer.DeclareSignal and injected by type. Listeners run in the order they were added; one removed
// while a Fire is running is not called afterwards.
using System;
using System.Collections.Generic;

namespace Zenject
{
    public abstract class SignalBase<TAction> where TAction : Delegate
    {
        private readonly List<Entry> _listeners = new List<Entry>();

        /// <summary>
        /// Adding the same listener twice is allowed here, and it is then called twice; Unlisten of
        /// one never added does nothing. Zenject rejects both cases.
        /// </summary>
        public void Listen(TAction listener)
        {
            if (listener == null)
            {
                throw new ArgumentNullException(nameof(listener));
            }
            _listeners.Add(new Entry { Action = listener });
        }

        public void Unlisten(TAction listener)
        {
            var index = _listeners.FindIndex(e => Equals(e.Action, listener));
            if (index >= 0)
            {
                _listeners[index].Removed = true;
                _listeners.RemoveAt(index);
            }
        }

        protected void Invoke(Action<TAction> call)
        {
            foreach (var entry in _listeners.ToArray())
            {
                if (!entry.Removed)
                {
                    call(entry.Action);
                }
            }
        }

        private sealed class Entry
        {
            public TAction Action;
            public bool Removed;
        }
    }

    public class Signal<TDerived> : SignalBase<Action>
        where TDerived : Signal<TDerived>
    {
        public void Fire()
        {
            Invoke(a => a());
        }
    }

    public class Signal<TDerived, TParam1> : SignalBase<Action<TParam1>>
        where TDerived : Signal<TDerived, TParam1>
    {
        public void Fire(TParam1 p1)
        {
            Invoke(a => a(p1));
        }
    }

    public class Signal<TDerived, TParam1, TParam2> : SignalBase<Action<TParam1, TParam2>>
        where TDerived : Signal<TDerived, TParam1, TParam2>
    {
        public void Fire(TParam1 p1, TParam2 p2)
        {
            Invoke(a => a(p1, p2));
        }
    }

    public class Signal<TDerived, TParam1, TParam2, TParam3> : SignalBase<Action<TParam1, TParam2, TParam3>>
        where TDerived : Signal<TDerived, TParam1, TParam2, TParam3>
    {
        public void Fire(TParam1 p1, TParam2 p2, TParam3 p3)
        {
            Invoke(a => a(p1, p2, p3));
        }
    }

    public class Signal<TDerived, TParam1, TParam2, TParam3, TParam4> : SignalBase<Action<TParam1, TParam2, TParam3, TParam4>>
        where TDerived : Signal<TDerived, TParam1, TParam2, TParam3, TParam4>
    {
        public void Fire(TParam1 p1, TParam2 p2, TParam3 p3, TParam4 p4)
        {
            Invoke(a => a(p1, p2, p3, p4));
        }
    }
}
