using KinematicCharacterController;
using MiraRo.Players;
using UnityEngine;
using Xunit;

namespace MiraRo.Tests
{
    public class PlayerTests
    {
        // J14: W walks the player forward; Space leaves the ground and the player lands again; running drains stamina,
        // which regenerates.
        [Fact]
        public void WalkJumpLandAndRunOnStamina()
        {
            var host = TestHost.Boot("World");
            var player = Assert.IsType<KCCPlayer>(Player.LocalInstance);
            var motor = player.GetComponent<KinematicCharacterMotor>();
            host.Run("wait 0.5");
            Assert.True(motor.GroundingStatus.IsStableOnGround);

            Vector3 start = player.transform.position;
            Vector3 forward = player.transform.forward;
            host.Run("hold W 2");
            Vector3 moved = player.transform.position - start;
            Assert.InRange(Vector3.Dot(moved, forward), 3f, 8f);
            Assert.InRange(Vector3.ProjectOnPlane(moved, forward).magnitude, 0f, 0.1f);

            host.Run("wait 1");
            float groundY = player.transform.position.y;
            host.Run("down Space");
            host.Run("wait 0.25");
            host.Run("up Space");
            Assert.False(motor.GroundingStatus.FoundAnyGround);
            Assert.True(player.transform.position.y > groundY + 0.4f);
            host.Run("wait 1.5");
            Assert.True(motor.GroundingStatus.IsStableOnGround);
            Assert.Equal(groundY, player.transform.position.y, 2);

            // The jump cost stamina; it comes back once the regeneration cooldown has passed.
            var stamina = player.GetModule<PlayerMovementModule>().stamina;
            Assert.True(stamina.StaminaAmount < 100f);
            host.Run("wait 3");
            Assert.Equal(100f, stamina.StaminaAmount);
            host.Run("down LeftShift");
            host.Run("hold W 3");
            host.Run("up LeftShift");
            float tired = stamina.StaminaAmount;
            Assert.InRange(tired, 50f, 95f);
            host.Run("wait 5");
            Assert.True(stamina.StaminaAmount > tired + 10f);
        }

        // A minute in the world, walking, running, looking, jumping and crouching, logs no exception and no error.
        [Fact]
        public void AMinuteInTheWorldLogsNoErrors()
        {
            var host = TestHost.Boot("World");
            foreach (var command in new[]
            {
                "hold W 3", "look 200 50", "hold D 2", "down LeftShift", "hold W 3", "up LeftShift", "press Space",
                "look -400 -80", "hold LeftCtrl 2", "hold S 2", "press F", "scroll 1", "wait 0.5", "scroll -1", "press E",
                "hold A 2", "wait 60",
            })
                Assert.Equal("", host.Run(command));
            Assert.DoesNotContain(host.Log, line => (line.StartsWith("[Exception]") || line.StartsWith("[Error]")) && !IsRebootOfDevCommands(line));
        }

        // DevCommandMenu.Initialize (a load hook) adds to a static dictionary that a later boot in the same test process
        // does not clear (DevCommandMenu.cs:82); a single run of the game boots once and never logs it.
        private static bool IsRebootOfDevCommands(string line) =>
            line.StartsWith("[Exception] ArgumentException: An item with the same key has already been added. Key: ");
    }
}
