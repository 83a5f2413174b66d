// Stand-in for Unity's yield instructions (UnityEngine): Coroutine, WaitForSeconds (simulated
// time), WaitUntil/WaitWhile, WaitForEndOfFrame, CustomYieldInstruction and AsyncOperation. The
// coroutines themselves are run by Player.
//
// AsyncOperation for subclasses (UnityWebRequestAsyncOperation, AssetBundleCreateRequest...):
// either call Complete() on the main thread when the work is finished, or override CheckDone()
// (polled from `isDone` on the main thread; when it first returns true the operation completes and
// `completed` fires). `progress` is virtual.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour Owner;
        internal readonly Stack<IEnumerator> Stack = new Stack<IEnumerator>();
        internal IEnumerator Routine;
        internal bool Done;
        internal double ResumeAt = -1;
        internal Coroutine WaitCoroutine;
        internal AsyncOperation WaitOperation;
        internal bool WaitEndOfFrame;
        internal int Frame;

        internal Coroutine()
        {
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float Seconds;

        public WaitForSeconds(float seconds)
        {
            Seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current
        {
            get { return null; }
        }

        public bool MoveNext()
        {
            return keepWaiting;
        }

        public virtual void Reset()
        {
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> _predicate;

        public WaitUntil(Func<bool> predicate)
        {
            _predicate = predicate;
        }

        public override bool keepWaiting
        {
            get { return !_predicate(); }
        }
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        private readonly Func<bool> _predicate;

        public WaitWhile(Func<bool> predicate)
        {
            _predicate = predicate;
        }

        public override bool keepWaiting
        {
            get { return _predicate(); }
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        private bool _isDone;
        private Action<AsyncOperation> _completed;

        public bool isDone
        {
            get
            {
                if (!_isDone && CheckDone())
                {
                    Complete();
                }
                return _isDone;
            }
        }

        public virtual float progress
        {
            get { return isDone ? 1f : 0f; }
        }

        public bool allowSceneActivation { get; set; } = true;

        public int priority { get; set; }

        /// <summary>Raised once when the operation completes; at once if it already has.</summary>
        public event Action<AsyncOperation> completed
        {
            add
            {
                if (_isDone)
                {
                    value?.Invoke(this);
                }
                else
                {
                    _completed += value;
                }
            }
            remove { _completed -= value; }
        }

        /// <summary>Polled from isDone until the operation completes; subclasses override to report their work done.</summary>
        protected virtual bool CheckDone()
        {
            return false;
        }

        /// <summary>Marks the operation done and raises `completed` (call on the main thread).</summary>
        protected internal void Complete()
        {
            if (_isDone)
            {
                return;
            }
            _isDone = true;
            var handlers = _completed;
            _completed = null;
            if (handlers != null)
            {
                try
                {
                    handlers(this);
                }
                catch (Exception e)
                {
                    Player.LogException(e);
                }
            }
        }
    }
}
