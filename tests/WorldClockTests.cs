/*
 * Tests the world clock in a booted World scene, where the day time drives the sun light and the
 * clock's hour hand. It also checks the sun position formula and the DayTime breakdown on their
 * own.
 */
using System;
using UnityEngine;
using Xunit;

namespace MiraRo.Tests
{
    public class WorldClockTests
    {
        // J48: the day advances, and the sun and the clock follow it.
        [Fact]
        public void TheDayAdvancesAndTheSunAndClockFollow()
        {
            var host = TestHost.Boot("World");
            var time = WorldTimeController.Instance.DayTime;
            // The World scene starts its day at nine o'clock.
            Assert.Equal(9, time.Hour);
            var sun = UnityEngine.Object.FindAnyObjectByType<Light>().transform;
            host.Run("wait 0.2");
            Quaternion morning = sun.localRotation;

            host.Run("wait 10");
            // 2400 s make a day: 10 s are 0.1 hours.
            Assert.Equal(9.1f, time.TotalHours, 2);
            Assert.NotEqual(morning, sun.localRotation);
            var hourHand = UnityEngine.Object.FindAnyObjectByType<Clock>().transform.Find("Hour Hand");
            // At 9.1 hours the hour hand sits at 9.1 / 12 × −360 = −273 degrees about z, which is
            // one full turn every twelve hours.
            Assert.Equal(Quaternion.Euler(0, 0, time.TotalHours / 12f * -360f), hourHand.localRotation);

            // Thousands of hours on, the clock still runs at its pace.
            time.Set(5000);
            host.Run("wait 10");
            Assert.Equal(5000.1f, time.TotalHours, 2);
        }

        [Fact]
        public void TheSunIsUpAtNoonAndDownAtMidnightInSummer()
        {
            SunPosition.CalculateSunPosition(new DateTime(2000, 6, 15, 12, 0, 0, DateTimeKind.Utc), 47, 8.5, out var noonAzimuth, out var noonElevation);
            SunPosition.CalculateSunPosition(new DateTime(2000, 6, 15, 0, 0, 0, DateTimeKind.Utc), 47, 8.5, out _, out var midnightElevation);
            // The outputs are in radians and are turned into degrees here before the range checks.
            Assert.InRange(noonElevation * 180 / Math.PI, 60, 67);
            Assert.InRange(noonAzimuth * 180 / Math.PI, 150, 210);
            Assert.True(midnightElevation < 0);

            SunPosition.CalculateSunPosition(new DateTime(2000, 12, 15, 12, 0, 0, DateTimeKind.Utc), 47, 8.5, out _, out var winterElevation);
            // Six months later the same noon sun stands far lower, at 15–22 degrees.
            Assert.InRange(winterElevation * 180 / Math.PI, 15, 22);
        }

        [Fact]
        public void DayTimeSplitsHoursIntoDaysAndMinutes()
        {
            var time = new DayTime(30, 30);
            // 30 hours fall on day 1, since the first 24 hours are day 0, at hour 30 − 24 = 6.
            Assert.Equal(1, time.Day);
            Assert.Equal(6, time.Hour);
            Assert.Equal(30, time.Minute);
            Assert.Equal("06:30 (Day 1)", time.ToString());
        }
    }
}
