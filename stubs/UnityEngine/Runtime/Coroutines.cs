// Stand-in for UnityEngine's coroutine types (Unity engine runtime): YieldInstruction, Coroutine, the Wait*
// instructions, CustomYieldInstruction, AsyncOperation and ResourceRequest. UnityStandIn.Player steps them.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityStandIn;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_Owner;
        internal IEnumerator m_Root;
        internal string m_MethodName;
        internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal bool m_Done;
        // what the coroutine waits for
        internal int m_Wait;             // Player.WaitKind
        internal int m_ResumeFrame;
        internal float m_ResumeTime;
        internal object m_WaitObject;

        internal Coroutine() { }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float m_WaitUntilTime = -1f;
        readonly float m_WaitTime;
        public WaitForSecondsRealtime(float time) { m_WaitTime = time; }
        public override bool keepWaiting
        {
            get
            {
                if (m_WaitUntilTime < 0f) m_WaitUntilTime = Time.realtimeSinceStartup + m_WaitTime;
                bool wait = Time.realtimeSinceStartup < m_WaitUntilTime;
                if (!wait) m_WaitUntilTime = -1f;
                return wait;
            }
        }
        public override void Reset() { m_WaitUntilTime = -1f; }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting { get { return !m_Predicate(); } }
    }

    public class AsyncOperation : YieldInstruction
    {
        internal bool m_IsDone;
        internal float m_Progress;

        /// <summary>
        /// Only isDone is public here; Unity's AsyncOperation also offers progress, priority,
        /// allowSceneActivation and a completed event, which this stub lacks.
        /// </summary>
        public bool isDone { get { return m_IsDone; } }

        // Marks the operation done (a coroutine that yields it goes on in the next frame).
        internal void Finish()
        {
            m_IsDone = true;
            m_Progress = 1f;
        }
    }

    public class ResourceRequest : AsyncOperation
    {
        internal Object m_Asset;
        public Object asset { get { return m_Asset; } }
    }
}
