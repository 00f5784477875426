using System.Linq;
using EldaRen;
using FMODUnity;
using TMPro;
using UnityEngine;
using Xunit;
using static MiraRo.Tests.VehicleTests;

namespace MiraRo.Tests
{
    /// <summary>
    /// The cockpit's buttons, switches and read-outs, used as a player does.
    /// </summary>
    public class ControlsTests
    {
        private static int OneShots(string path) => FmodDevice.OneShots.Count(o => o.Path == path);

        // J26: a push button is down while E is held (its hold time counts) with a push and a release click; the light
        // switch toggles with its own click and the cabin lamps follow it while the lights grid has power (its status
        // lamp shows unpowered when the power is gone, and the lamps go out).
        [Fact]
        public void ButtonsAndTheLightSwitch()
        {
            var host = Boot();
            var button = Find<Button>("Cooling Button");
            StandAt(host, "Cooling Button");
            host.Run("down E");
            host.Run("wait 0.5");
            Assert.True(button.ReadValue().Bool);
            Assert.InRange(button.HoldTime, 0.3f, 0.6f);
            Assert.Equal(1, OneShots("event:/Shots/VHControlsButtonMPush"));
            host.Run("up E");
            host.Run("wait 0.1");
            Assert.False(button.ReadValue().Bool);
            Assert.Equal(0f, button.HoldTime);
            Assert.Equal(1, OneShots("event:/Shots/VHControlsButtonMRelease"));

            var lightSwitch = Find<Switch>("Light Switch");
            var lamp = Find<Lamp>("Cabin Lamp Front");
            Press(host, "Light Switch");
            Assert.True(lightSwitch.State);
            Assert.Equal(1, OneShots("event:/Shots/VHControlsSwitchMOn"));
            host.Run("wait 0.2");
            Assert.Equal(Lamp.State.On, lamp.CurrentState);
            Assert.True(lamp.IsOn);
            Assert.Equal(Lamp.State.On, Find<Lamp>("Lights Lamp").CurrentState);

            host.Run("press E");
            Assert.False(lightSwitch.State);
            Assert.Equal(Lamp.State.Off, lamp.CurrentState);
            host.Run("press E");
            Module<PowerStorage>().SetStoredPower(0);
            host.Run("wait 0.3");
            Assert.Equal(Lamp.State.Off, lamp.CurrentState);
            Assert.False(lamp.IsOn);
            Assert.Equal(Lamp.State.Unpowered, Find<Lamp>("Lights Lamp").CurrentState);
        }

        // J27: the speed text shows the vehicle's exposed speed on screen; the throttle's read-out (wired by
        // FindValueProvider) shows the lever's value; the rpm needle turns with the engine's rpm; the fuel bar shows the
        // normalized fuel; the brightness lever's value binding writes the dash light's intensity.
        [Fact]
        public void GaugesShowTheirValuesAndBindingsWriteThem()
        {
            var host = Boot();
            host.Run("wait 0.3");
            // At rest the speed reads 0 (a hair below it shows as -0).
            Assert.Matches(@"\[world text\] -?0 km/h", host.Run("screen"));
            Assert.Equal("THR 0.00", Find<TMP_Text>("Throttle Gauge").text);

            var block = new MaterialPropertyBlock();
            Module<FuelStorage>().SetFuel(25);
            host.Run("wait 1");
            Find<MeshRenderer>("Fuel Gauge").GetPropertyBlock(block);
            Assert.Equal(0.25f, block.GetFloat("_FillAmount"), 2);

            var needle = Find<RotaryGauge>("RPM Gauge").transform.Find("Needle");
            Quaternion idle = needle.localRotation;
            RunDevCommand(host, "Vehicle >", "Start Engine");
            StandAt(host, "Throttle Lever");
            Drag(host, 0, 40, 40);
            host.Run("wait 1");
            Assert.Equal("THR 1.00", Find<TMP_Text>("Throttle Gauge").text);
            Assert.True(Module<Engine>().RPM > 5000f);
            Assert.True(Quaternion.Angle(idle, needle.localRotation) > 90f);

            var light = Find<Light>("Dash Light");
            StandAt(host, "Dash Brightness");
            Drag(host, 0, 40, 40);
            Assert.Equal(2f, light.intensity, 2);
            Drag(host, 0, -40, 40);
            Assert.Equal(0f, light.intensity, 2);
        }
    }
}
