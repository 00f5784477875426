/*
 * Checks how each fixed step drives the tick system's static events. One test records the order of
 * the PreTick, Tick, LateTick and LowTick phases and the delta passed on each step. The other
 * checks that pausing the time scale stops ticks, and that unpausing restarts them.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace MiraRo.Tests
{
    public class TickTests
    {
        [Fact]
        public void EachFixedStepRaisesThePhasesInOrderWithALowTickEveryTenth()
        {
            var host = TestHost.Boot();
            // Set after boot so the wait below runs at this step: 1 s / 0.025 s gives 40 steps.
            Time.fixedDeltaTime = 0.025f;
            var phases = new List<string>();
            var deltas = new List<float>();
            TickSystem.PreTick += () => { phases.Add("pre"); deltas.Add(TickSystem.TickDelta); };
            TickSystem.Tick += () => phases.Add("tick");
            TickSystem.LateTick += () => phases.Add("late");
            TickSystem.LowTick += () => phases.Add("low");

            host.Run("wait 1");

            // 1 s at 0.025 s is 40 ticks; the first is a low tick, then every 10th.
            Assert.Equal(40, deltas.Count);
            // Each step adds three phases, and four steps add a low entry (steps 1, 11, 21 and
            // 31), so 120 + 4 = 124.
            Assert.Equal(40 * 3 + 4, phases.Count);
            Assert.Equal(new[] { "pre", "tick", "late", "low", "pre", "tick", "late", "pre" }, phases.GetRange(0, 8));
            // Step 1 fills indexes 0–3 and steps 2–10 fill 4–30, so step 11's late, low and the
            // next pre land at 33–35.
            Assert.Equal(new[] { "late", "low", "pre" }, phases.GetRange(2 + 10 * 3 + 1, 3));
            Assert.All(deltas, d => Assert.Equal(Time.fixedDeltaTime, d));
        }

        [Fact]
        public void NoTicksRunWhilePaused()
        {
            var host = TestHost.Boot();
            int ticks = 0;
            TickSystem.Tick += () => ticks++;
            try
            {
                TimeScaleController.Paused = true;
                host.Run("wait 1");
                Assert.Equal(0, ticks);
            }
            finally
            {
                // Paused is static, so it is cleared even when the assert fails, or later tests
                // would run with no ticks.
                TimeScaleController.Paused = false;
            }
            host.Run("wait 1");
            // Only the second wait counts: 50 ticks for 1 s, which is a 0.02 s step.
            Assert.Equal(50, ticks);
        }
    }
}
