using System.Linq;
using FMODUnity;
using KinematicCharacterController;
using MiraRo.Animation.Characters;
using MiraRo.Host.Scenes;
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

            // Left Alt holds the secondary movement state, a slower walk.
            host.Run("wait 1");
            start = player.transform.position;
            host.Run("down LeftAlt");
            host.Run("hold W 2");
            host.Run("up LeftAlt");
            Assert.InRange(Vector3.Dot(player.transform.position - start, forward), 1f, 0.6f * Vector3.Dot(moved, forward));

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

            // With the Manual input source, a jump set in its field (as the inspector does) jumps.
            player.InputComponent.source = PlayerInputController.InputSource.Manual;
            SceneKit.Set(player.InputComponent, "jumpInput", new PlayerInputController.ButtonInput { value = true });
            host.Run("wait 0.25");
            Assert.False(motor.GroundingStatus.FoundAnyGround);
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
            Assert.DoesNotContain(host.Log, line => (line.StartsWith("[Exception]") || line.StartsWith("[Error]")));
        }

        // J15: mouse look turns the body by the look sensitivity preference; scrolling up zooms in (a narrower field of
        // view) and down zooms back out; walking bobs the head (its animator's walk and speed parameters).
        [Fact]
        public void LookFollowsSensitivityZoomNarrowsTheViewAndWalkingBobsTheHead()
        {
            var host = TestHost.Boot("World");
            var player = Player.LocalInstance;
            host.Run("wait 0.5");
            float yaw = player.transform.eulerAngles.y;
            host.Run("look 100 0");
            host.Run("wait 0.1");
            float turned = Mathf.DeltaAngle(yaw, player.transform.eulerAngles.y);
            Assert.True(turned > 1f);
            UserPrefs.LookSensitivity.value = 2f;
            yaw = player.transform.eulerAngles.y;
            host.Run("look 100 0");
            host.Run("wait 0.1");
            Assert.Equal(2 * turned, Mathf.DeltaAngle(yaw, player.transform.eulerAngles.y), 1);
            UserPrefs.LookSensitivity.value = 1f;

            float fov = player.Camera.fieldOfView;
            host.Run("scroll 1");
            host.Run("wait 1");
            Assert.True(player.Camera.fieldOfView < fov - 10);
            host.Run("scroll -1");
            host.Run("wait 1");
            Assert.Equal(fov, player.Camera.fieldOfView, 0);

            var head = player.Camera.GetComponentInParent<Animator>();
            Assert.Equal(0f, head.GetFloat("speed"));
            host.Run("down W");
            host.Run("wait 1");
            Assert.True(head.GetFloat("speed") > 1f);
            host.Run("up W");
        }

        // J16: held crouch lowers the player; under the low ceiling it stays down after the key is released and stands
        // once out. A steep slope slides the player down; jumping while standing at a ledge climbs onto it.
        [Fact]
        public void CrouchStaysDownUnderTheCeilingSlopesSlideAndLedgesAreClimbed()
        {
            var host = TestHost.Boot("World");
            var player = Player.LocalInstance;
            var movement = player.GetModule<PlayerMovementModule>();
            Place(player, new Vector3(-5.3f, 0, 0), -90);
            host.Run("down LeftCtrl");
            host.Run("hold W 2.5");
            host.Run("up LeftCtrl");
            host.Run("wait 1");
            Assert.InRange(player.transform.position.x, -9.5f, -6.5f);
            Assert.True(movement.crouching.IsCrouching);
            Assert.True(player.Height < WorldPlayer.CeilingUnderside);
            host.Run("hold W 3");
            host.Run("wait 1");
            Assert.True(player.transform.position.x < -10.5f);
            Assert.Equal(WorldPlayer.StandingHeight, player.Height, 2);

            Place(player, WorldPlayerExtras.SlopeTop, 0);
            Assert.Contains(Enumerable.Range(0, 30), _ => host.Run("wait 0.0167") == "" && movement.sliding.IsSliding);
            host.Run("wait 1.5");
            Assert.False(movement.sliding.IsSliding);
            Assert.True(player.transform.position.y < 0.1f && player.transform.position.z > WorldPlayerExtras.SlopeTop.z + 0.5f);

            Place(player, WorldPlayerExtras.LedgeFoot, 0);
            host.Run("wait 0.5");
            host.Run("press Space");
            host.Run("wait 0.2");
            Assert.True(movement.climbing.IsClimbing);
            host.Run("wait 1.3");
            Assert.Equal(WorldPlayerExtras.LedgeHeight, player.transform.position.y, 1);
            Assert.True(player.transform.position.z > WorldPlayerExtras.LedgeFoot.z + 0.4f);
        }

        // J17, J19: aiming at the ladder shows its hint and outline; interacting takes the player to its top; back at the
        // bottom it is outlined again. Holding a lever (that allows no camera axis) blocks looking until it is released.
        [Fact]
        public void LadderShowsHintAndOutlineAndClimbsAndAHeldLeverBlocksLooking()
        {
            var host = TestHost.Boot("World");
            var player = Player.LocalInstance;
            var interaction = player.GetModule<PlayerInteractionModule>();
            var ladderRenderer = Object.FindObjectsByType<Ladder>(FindObjectsSortMode.None).Single().GetComponentInChildren<Renderer>();
            Place(player, WorldPlayerExtras.LadderBottom, 0);
            host.Run("wait 0.5");
            Assert.Contains("[E/LeftButton] Climb", host.Run("screen"));
            Assert.True(IsOutlined(host, ladderRenderer));
            host.Run("press E");
            host.Run("wait 0.2");
            Assert.InRange(Vector3.Distance(WorldPlayerExtras.LadderTop, player.transform.position), 0f, 0.05f);
            Assert.DoesNotContain("Climb", host.Run("screen"));

            Place(player, WorldPlayerExtras.LadderBottom, 0);
            host.Run("wait 0.5");
            Assert.True(IsOutlined(host, ladderRenderer));

            // A teleport that also turns the player lands where it was asked to.
            var lever = Object.FindObjectsByType<Lever>(FindObjectsSortMode.None).First(l => l.name == "Temperature Lever");
            var leverSpot = new Vector3(lever.transform.position.x, 0, lever.transform.position.z + 0.8f);
            Place(player, leverSpot, 180);
            Assert.InRange(Vector3.Distance(leverSpot, player.transform.position), 0f, 0.01f);
            host.Run("wait 0.5");
            Assert.Same(lever, interaction.AvailableTarget);
            host.Run("down E");
            host.Run("wait 0.1");
            Assert.Same(lever, interaction.CurrentInteractingTarget);
            float yaw = player.transform.eulerAngles.y;
            host.Run("look 200 0");
            host.Run("wait 0.1");
            Assert.Equal(yaw, player.transform.eulerAngles.y, 1);
            host.Run("up E");
            host.Run("wait 0.1");
            host.Run("look 200 0");
            host.Run("wait 0.1");
            Assert.NotEqual(yaw, player.transform.eulerAngles.y, 1);
        }

        // Places the player facing the yaw.
        private static void Place(Player player, Vector3 position, float yaw) => player.TeleportTo(position, new Vector3(0, yaw, 0));

        // The aimed target is outlined from the fixed step, so a frame without one shows no outline: look a few frames.
        private static bool IsOutlined(MiraRo.Host.GameHost host, Renderer renderer) =>
            Enumerable.Range(0, 3).Any(_ => host.Run("wait 0.0167") == "" && OutlineRenderer.outlinedRenderers.Any(o => o.renderer == renderer));

        // J22: the flashlight key toggles the light, with its on and off sounds.
        [Fact]
        public void FlashlightTogglesWithASound()
        {
            var host = TestHost.Boot("World");
            var light = Player.LocalInstance.GetComponentInChildren<PlayerFlashlight>().GetComponent<Light>();
            host.Run("wait 1");
            host.Run("press F");
            Assert.True(light.enabled);
            Assert.Equal("event:/Shots/PLFlashlightOn", FmodDevice.OneShots.Last().Path);
            host.Run("press F");
            Assert.False(light.enabled);
            Assert.Equal("event:/Shots/PLFlashlightOff", FmodDevice.OneShots.Last().Path);
        }

        // J23: jumping and landing play their step sounds with the ground's material (snow on the ground, metal on the
        // ladder's platform); the body animator follows the movement. Footsteps come from the walk animation's foot-IK
        // curves, which the stand-in animator (no clips) never moves, so no walk step is heard.
        [Fact]
        public void JumpAndLandSoundsFollowTheGroundMaterialAndTheBodyAnimatorFollowsMovement()
        {
            var host = TestHost.Boot("World");
            var player = Player.LocalInstance;
            host.Run("wait 1");
            host.Run("press Space");
            host.Run("wait 1.5");
            Assert.Equal((float)PlayerAudioModule.GroundMaterial.Snow, FmodDevice.LastInstance("event:/Shots/PLStepsJump").Parameters["Material"]);
            Assert.Equal((float)PlayerAudioModule.GroundMaterial.Snow, FmodDevice.LastInstance("event:/Shots/PLStepsLand").Parameters["Material"]);

            Place(player, WorldPlayerExtras.LadderTop + new Vector3(0, 0, 1), 0);
            host.Run("wait 1");
            host.Run("press Space");
            host.Run("wait 1.5");
            Assert.Equal((float)PlayerAudioModule.GroundMaterial.Metal, FmodDevice.LastInstance("event:/Shots/PLStepsJump").Parameters["Material"]);
            Assert.Equal((float)PlayerAudioModule.GroundMaterial.Metal, FmodDevice.LastInstance("event:/Shots/PLStepsLand").Parameters["Material"]);

            var body = player.GetComponentInChildren<CharacterAnimationController>().GetComponent<Animator>();
            host.Run("down W");
            host.Run("wait 1");
            Assert.True(body.GetFloat("speed_smoothed") > 1f);
            Assert.True(body.GetFloat("direction_z") > 0.5f);
            host.Run("up W");
            Assert.Null(FmodDevice.LastInstance("event:/Shots/PLStepsWalk"));

            // The torso twist pass (with no twist asked) keeps the head's pose as the animation left it.
            var head = body.GetBoneTransform(HumanBodyBones.Head);
            head.localRotation = Quaternion.Euler(20, 0, 0);
            host.Run("wait 0.1");
            Assert.Equal(20f, head.localEulerAngles.x, 1);
        }
    }
}
