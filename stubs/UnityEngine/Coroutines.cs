// Stand-in for the Unity engine: coroutines and what they wait on (WaitForSeconds, AsyncOperation).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
    }

    /// <summary>A running routine: a stack of nested IEnumerators and what the top one waits on.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        object waitingOn;
        double resumeTime;
        internal int lastFrame;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }

        internal bool Ready
        {
            get
            {
                if (waitingOn is WaitForSeconds) return Time.timeD >= resumeTime - 1e-6;
                if (waitingOn is Coroutine c) return c.done;
                if (waitingOn is AsyncOperation op) return op.isDone;
                // Any other yielded value just waits one frame here, whereas Unity treats some
                // yields differently; for example, WaitForEndOfFrame resumes at the end of the
                // same frame.
                return true;
            }
        }

        /// <summary>Runs until the routine yields something to wait on, or ends.</summary>
        internal void Resume()
        {
            lastFrame = Time.frameNumber;
            while (!done)
            {
                var top = stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Engine.LogException(e);
                    done = true;
                    return;
                }
                if (!more)
                {
                    stack.Pop();
                    if (stack.Count == 0) done = true;
                    continue;
                }
                if (top.Current is IEnumerator nested)
                {
                    stack.Push(nested);
                    continue;
                }
                waitingOn = top.Current;
                if (waitingOn is WaitForSeconds w) resumeTime = Time.timeD + w.seconds;
                return;
            }
        }
    }
}
