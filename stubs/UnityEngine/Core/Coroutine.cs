// Engine stand-in: UnityEngine.Coroutine and the yield instructions (WaitForSeconds, WaitUntil, …) that
// Unity's coroutine scheduler understands.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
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

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float Seconds;

        public WaitForSeconds(float seconds)
        {
            Seconds = seconds;
        }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        /// <summary>
        /// Unity's WaitForSecondsRealtime overrides Reset to clear its end time; this stub does
        /// not, so calling Reset leaves a running wait as it is.
        /// </summary>
        private float _until = -1f;

        public WaitForSecondsRealtime(float time)
        {
            waitTime = time;
        }

        public float waitTime { get; set; }

        public override bool keepWaiting
        {
            get
            {
                if (_until < 0f)
                    _until = Time.realtimeSinceStartup + waitTime;
                // Unity keeps waiting while the real time is strictly below the end; here a time
                // within a millionth of a second of the end already counts as done.
                if (Time.realtimeSinceStartup + 1e-6f < _until)
                    return true;
                _until = -1f;
                return false;
            }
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

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        private readonly MonoBehaviour _owner;
        private readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        private object _wait;
        private int _waitFrame;
        private float _waitStart;
        private bool _running;

        internal readonly IEnumerator Root;
        internal bool IsDone { get; private set; }

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            _owner = owner;
            Root = routine;
            _stack.Push(routine);
            Engine.AddCoroutine(this);
        }

        internal void Stop()
        {
            if (IsDone)
                return;
            IsDone = true;
            _stack.Clear();
            _owner._coroutines.Remove(this);
            Engine.RemoveCoroutine(this);
        }

        internal bool IsReady(Engine.Phase phase)
        {
            switch (_wait)
            {
                case WaitForEndOfFrame _:
                    return phase == Engine.Phase.EndOfFrame;
                case WaitForFixedUpdate _:
                    return phase == Engine.Phase.Fixed;
                case WaitForSeconds w:
                    return phase == Engine.Phase.Update && Time.time + 1e-6f >= _waitStart + w.Seconds;
                case IEnumerator custom:
                    return phase == Engine.Phase.Update && Time.frameCount > _waitFrame && !custom.MoveNext();
                case AsyncOperation op:
                    return phase == Engine.Phase.Update && op.isDone;
                case Coroutine other:
                    return phase == Engine.Phase.Update && other.IsDone;
                default:
                    return phase == Engine.Phase.Update && Time.frameCount > _waitFrame;
            }
        }

        internal void Step()
        {
            if (_running || IsDone)
                return;
            _running = true;
            try
            {
                while (!IsDone && _stack.Count > 0)
                {
                    var top = _stack.Peek();
                    bool moved = false;
                    try
                    {
                        moved = top.MoveNext();
                    }
                    catch (Exception e)
                    {
                        // Rethrown with its own stack trace, which Unity logs for a failing coroutine.
                        Engine.Call(() => System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e).Throw());
                        Stop();
                        return;
                    }
                    if (IsDone)
                        return;
                    if (!moved)
                    {
                        _stack.Pop();
                        continue;
                    }
                    var current = top.Current;
                    if (current is IEnumerator nested && !(current is CustomYieldInstruction))
                    {
                        _stack.Push(nested);
                        continue;
                    }
                    _wait = current;
                    _waitFrame = Time.frameCount;
                    _waitStart = Time.time;
                    if (current is CustomYieldInstruction custom && !custom.keepWaiting)
                        continue;
                    if (current is Coroutine other && other.IsDone)
                        continue;
                    return;
                }
                Stop();
            }
            finally
            {
                _running = false;
            }
        }
    }
}
