// Stand-in for Unity's coroutine types (UnityEngine): Coroutine, YieldInstruction, WaitForSeconds,
// WaitForSecondsRealtime, WaitForEndOfFrame, CustomYieldInstruction, WaitUntil, WaitWhile. They are run by
// Lifecycle.cs on EngineLoop.RunFrame.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        // what it waits for
        internal int waitKind;          // 0 next frame, 1 scaled seconds, 2 end of frame, 3 another coroutine
        internal int waitFrame;
        internal double waitUntil;
        internal Coroutine waitFor;
        internal Coroutine() { }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) => m_Seconds = seconds;
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        double m_WaitUntil = -1;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) => waitTime = time;
        public override bool keepWaiting
        {
            get
            {
                if (m_WaitUntil < 0) m_WaitUntil = Time.s_realtime + waitTime;
                if (Time.s_realtime < m_WaitUntil) return true;
                m_WaitUntil = -1;
                return false;
            }
        }
        public override void Reset() => m_WaitUntil = -1;
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitUntil(Func<bool> predicate) => m_Predicate = predicate;
        public override bool keepWaiting => !m_Predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitWhile(Func<bool> predicate) => m_Predicate = predicate;
        public override bool keepWaiting => m_Predicate();
    }
}
