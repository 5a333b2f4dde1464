// Stand-in for the Unity engine: coroutines (Coroutine, YieldInstruction, WaitForSeconds, CustomYieldInstruction,
// WaitForSecondsRealtime) and the scheduler that resumes them each frame after Update. Headless; no drawing.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    /// <summary>Resumes the coroutine once this many seconds of scaled time (Time.time) have passed.</summary>
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    /// <summary>A yield value that holds the coroutine while keepWaiting is true (checked once a frame).</summary>
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    /// <summary>Waits in unscaled time (Time.realtimeSinceStartup), so it runs while timeScale is 0.</summary>
    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        double until = -1;
        public float waitTime { get; set; }

        public WaitForSecondsRealtime(float time) { waitTime = time; }

        public override bool keepWaiting
        {
            get
            {
                if (until < 0) until = Time.s_unscaledTime + waitTime;
                if (Time.s_unscaledTime < until) return true;
                until = -1;
                return false;
            }
        }

        public override void Reset() => until = -1;
    }

    /// <summary>A running coroutine: a stack of enumerators (a yielded IEnumerator runs nested on top).</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_owner;
        internal readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        internal bool m_done;
        internal int m_readyFrame;
        internal double m_waitUntil;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_owner = owner;
            m_stack.Push(routine);
        }

        internal void Stop()
        {
            if (m_done) return;
            m_done = true;
            m_owner.m_coroutines.Remove(this);
        }
    }

    internal static class Coroutines
    {
        static readonly List<Coroutine> all = new List<Coroutine>();

        internal static void Start(Coroutine co)
        {
            all.Add(co);
            co.m_owner.m_coroutines.Add(co);
            Advance(co);
        }

        /// <summary>The frame's coroutine step: each one that yielded in an earlier frame and whose wait is over.</summary>
        internal static void RunFrame()
        {
            foreach (var co in all.ToArray())
                if (!co.m_done && Time.frameCount >= co.m_readyFrame && Time.s_time >= co.m_waitUntil) Advance(co);
            all.RemoveAll(c => c.m_done);
        }

        static void Advance(Coroutine co)
        {
            while (!co.m_done)
            {
                var top = co.m_stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); co.Stop(); return; }
                if (co.m_done) return;
                if (!moved)
                {
                    co.m_stack.Pop();
                    if (co.m_stack.Count == 0) { co.Stop(); return; }
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested) { co.m_stack.Push(nested); continue; }
                co.m_readyFrame = Time.frameCount + 1;
                co.m_waitUntil = y is WaitForSeconds w ? Time.s_time + w.m_Seconds : 0.0;
                return;
            }
        }

        internal static void StopAll(MonoBehaviour mb)
        {
            if (mb.m_coroutines.Count == 0) return;
            foreach (var co in mb.m_coroutines.ToArray()) co.Stop();
        }

        internal static void Reset()
        {
            foreach (var co in all) co.m_done = true;
            all.Clear();
        }
    }
}
