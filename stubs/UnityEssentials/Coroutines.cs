// Stand-in for UnityEssentials' Coroutines, Delay/InvokeDelayed and RepeatTimer helpers.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.StandIn;

namespace UnityEssentials
{
    public static class Coroutines
    {
        private static readonly List<(int frame, Action action)> pending = new();
        private static int frame;

        /// Runs the action on the next frame, after the Update messages.
        public static void InvokeWithFrameDelay(Action action)
        {
            pending.Add((frame, action));
        }

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void Register()
        {
            pending.Clear();
            frame = 0;
            EngineRuntime.FrameStart += () => frame++;
            EngineRuntime.AfterUpdate += RunPending;
        }

        private static void RunPending()
        {
            var due = pending.FindAll(p => p.frame < frame);
            pending.RemoveAll(p => p.frame < frame);
            foreach (var p in due)
            {
                try { p.action(); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }

    public struct Delay
    {
        public float seconds;

        public static Delay Seconds(float seconds) => new Delay { seconds = seconds };
    }

    public static class DelayExtensions
    {
        /// Runs the action once the delay has passed, as a coroutine of the behaviour.
        public static Coroutine InvokeDelayed(this MonoBehaviour behaviour, Delay delay, Action action)
        {
            return behaviour.StartCoroutine(InvokeAfter(delay, action));
        }

        private static IEnumerator InvokeAfter(Delay delay, Action action)
        {
            yield return new WaitForSeconds(delay.seconds);
            action();
        }
    }

    /// Counts time and reports each time the interval has elapsed.
    public struct RepeatTimer
    {
        public float interval;
        private float elapsed;

        public static RepeatTimer Create(float interval) => new RepeatTimer { interval = interval };

        public bool Update(float deltaTime)
        {
            elapsed += deltaTime;
            if (elapsed < interval) return false;
            elapsed = interval > 0 ? elapsed % interval : 0;
            return true;
        }
    }
}
