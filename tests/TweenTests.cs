/*
 * Drives tweens on fresh transforms through host waits and checks where they end up. The tests
 * cover linear progress over a tween's duration and an exact end value with one callback. They
 * also check that a tween made with autoStart off reads its start value only when Start is called,
 * and that Skip and a Then chain finish without a double start. The last test checks every ease
 * curve's endpoints and one midpoint.
 */
using SimpleTween;
using UnityEngine;
using Xunit;

namespace MiraRo.Tests
{
    public class TweenTests
    {
        [Fact]
        public void PositionTweenMovesOverItsDurationAndEndsExactly()
        {
            var host = TestHost.Boot();
            var target = new GameObject("moved").transform;
            int calls = 0;
            target.TweenPosition(new Vector3(10, 0, 0), 1f).SetEase(EaseType.Linear).Callback(() => calls++);

            host.Run("wait 0.5");
            // Linear over 1 s puts x near 5 at 0.5 s; the range allows for frame steps.
            Assert.InRange(target.position.x, 4f, 6f);
            host.Run("wait 0.6");
            // After 1.1 s in all, the tween has passed its end, so x is exactly the target and the
            // callback has run once.
            Assert.Equal(10f, target.position.x);
            Assert.Equal(1, calls);
        }

        [Fact]
        public void LocalTweenWithoutStartReadsTheCurrentValueAtStart()
        {
            var host = TestHost.Boot();
            var target = new GameObject("rotated").transform;
            target.localPosition = new Vector3(0, 2, 0);
            var tween = target.TweenLocalPosition(new Vector3(0, 4, 0), 1f, autoStart: false).SetEase(EaseType.Linear);
            // Moved after creation: the tween must start from 3, not from 2, so at 0.5 s y is
            // about 3.5.
            target.localPosition = new Vector3(0, 3, 0);
            tween.Start();
            host.Run("wait 0.5");
            Assert.InRange(target.localPosition.y, 3.4f, 3.6f);
        }

        [Fact]
        public void SkipCompletesOnceAndAChainStartsFromTheEnd()
        {
            var host = TestHost.Boot();
            var target = new GameObject("skipped").transform;
            int calls = 0;
            var first = target.TweenScale(new Vector3(2, 2, 2), 5f).Callback(() => calls++);
            // Skip jumps straight to the end value and fires the callback; the wait after it shows
            // the callback does not fire again.
            first.Skip();
            Assert.Equal(new Vector3(2, 2, 2), target.localScale);
            host.Run("wait 0.2");
            Assert.Equal(1, calls);

            var a = target.TweenScale(new Vector3(3, 3, 3), 0.2f);
            // The chained tween starts when a ends, so the scale ends at one; the log check shows
            // it was not started twice.
            a.Then(target.TweenScale(new Vector3(1, 1, 1), 0.2f));
            host.Run("wait 1");
            Assert.Equal(Vector3.one, target.localScale);
            Assert.DoesNotContain(host.Log, l => l.Contains("already been started"));
        }

        [Fact]
        public void EveryEaseMapsZeroToZeroAndOneToOne()
        {
            foreach (EaseType type in System.Enum.GetValues(typeof(EaseType)))
            {
                Assert.Equal(0f, Ease.Get(type).Evaluate(0), 4);
                Assert.Equal(1f, Ease.Get(type).Evaluate(1), 4);
            }
            // Pins one interior value of EaseInOut, beyond its endpoints, to four decimals.
            Assert.Equal(0.15625f, Ease.EaseInOut.Evaluate(0.25f), 4);
        }
    }
}
