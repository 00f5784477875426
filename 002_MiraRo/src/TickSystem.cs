using System;
using UnityEngine;

namespace MiraRo
{
    /// <summary>
    /// The simulation clock. Every fixed step raises PreTick, Tick and LateTick in that order, so
    /// each phase sees what the one before it wrote: consumers are billed on PreTick, the battery
    /// applies the totals on Tick, gauges, lamps and cables show the result on LateTick. Every
    /// LOW_TICK_INTERVAL-th tick then also raises LowTick, for screens and polling that do not need
    /// the full rate. No fixed steps run while the time scale is 0, so a pause stops every tick.
    /// </summary>
    public static class TickSystem
    {
        /// <summary>
        /// At the default fixed step of 0.02 s, a low tick comes every 0.2 s.
        /// </summary>
        public const int LOW_TICK_INTERVAL = 10;

        public static event Action PreTick;
        public static event Action Tick;
        public static event Action LateTick;
        public static event Action LowTick;

        /// <summary>
        /// Seconds of game time covered by one tick, the fixed step; a per-second rate times
        /// TickDelta is the amount for one tick.
        /// </summary>
        public static float TickDelta { get; private set; }

        private static int tickCount;

        /// <summary>
        /// Runs before anything else loads. The handlers of a previous run are dropped, since their
        /// owners are gone, and a hidden object is created that drives the ticks from the fixed
        /// update.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void Initialize()
        {
            PreTick = null;
            Tick = null;
            LateTick = null;
            LowTick = null;
            tickCount = 0;
            TickDelta = Time.fixedDeltaTime;

            var gameObject = new GameObject(nameof(TickSystem));
            gameObject.AddComponent<TickRunner>();
            UnityEngine.Object.DontDestroyOnLoad(gameObject);
        }

        /// <summary>
        /// The first tick is also a low tick. An exception in a handler skips the rest of this tick
        /// but not the count, so the low tick keeps its rate.
        /// </summary>
        private static void RunTick()
        {
            TickDelta = Time.fixedDeltaTime;
            bool isLowTick = tickCount++ % LOW_TICK_INTERVAL == 0;

            PreTick?.Invoke();
            Tick?.Invoke();
            LateTick?.Invoke();

            if (isLowTick)
                LowTick?.Invoke();
        }

        private class TickRunner : MonoBehaviour
        {
            private void FixedUpdate() => RunTick();
        }
    }
}
