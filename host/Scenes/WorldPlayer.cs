/*
 * Builds the ground with a wall and a low ceiling, the player character with its motor, camera,
 * input, modules and bone hierarchy, and the user-interface canvas. Build creates the Snow and
 * Metal materials first, because the ground collider and the audio module's material mapping both
 * use them. The input actions are loaded once from a JSON file next to the program and shared
 * between the player's action references and the book's input hints. Components are added in a set
 * order: input, then KCCPlayer, then its modules, with the rig module ahead of the head and audio
 * modules. WorldPlayerExtras.Build runs last.
 */
using System;
using System.IO;
using KinematicCharacterController;
using MiraRo.Animation;
using MiraRo.Animation.Characters;
using MiraRo.Players;
using MiraRo.UI;
using TMPro;
using UnityEngine;
using UnityEngine.Animations.Rigging;
using UnityEngine.InputSystem;
using UnityEngine.StandIn;
using UnityEngine.UI;
using static MiraRo.Host.Scenes.SceneKit;

namespace MiraRo.Host.Scenes
{
    /// <summary>
    /// The world's ground (with a wall and a low ceiling), the player as its prefab holds it, and the user interface.
    /// </summary>
    public static class WorldPlayer
    {
        /// <summary>
        /// Also the name of the player's GameObject.
        /// </summary>
        public const string PlayerName = "Player";
        /// <summary>
        /// Relative to the program's base directory, not to the working directory.
        /// </summary>
        public const string InputActionsFile = "Assets/InputActions.json";

        // Where the player stands when the scene starts, facing +Z.
        public static readonly Vector3 SpawnPoint = new Vector3(0, 0, 0);

        // The ground materials the footsteps tell apart: snow outside, metal on the ladder's platform.
        public static PhysicsMaterial Snow { get; private set; }
        /// <summary>
        /// New instances are made on each Build. The audio module's dictionary is keyed by these
        /// exact objects, so a collider is told apart only if it shares one of them.
        /// </summary>
        public static PhysicsMaterial Metal { get; private set; }

        /// <summary>
        /// Given the name "Player" when the player is built.
        /// </summary>
        public const int PlayerLayer = 6;

        // Standing and crouched heights (the crouched one fits under the low ceiling, the standing one does not).
        public const float StandingHeight = 1.8f;
        /// <summary>
        /// The ceiling box is centred at 1.4 + 0.25 = 1.65 with a height of 0.5, so it spans 1.4 to
        /// 1.9. A 1.8 m standing capsule cannot fit under it.
        /// </summary>
        public const float CeilingUnderside = 1.4f;

        /// <summary>
        /// The materials must be set before BuildGround and BuildPlayer read them, and the actions
        /// must be loaded before the player and the UI take references from them.
        /// </summary>
        public static void Build(Transform world)
        {
            Snow = new PhysicsMaterial("Snow");
            Metal = new PhysicsMaterial("Metal");
            BuildGround(world);
            var actions = LoadInputActions();
            BuildPlayer(world, actions);
            BuildUserInterface(world, actions);
            WorldPlayerExtras.Build(world);
        }

        /// <summary>
        /// The game's input action asset, shipped beside the program as a .inputactions JSON file.
        /// </summary>
        public static InputActionAsset LoadInputActions()
        {
            // File.ReadAllText throws if the file is not there, so a missing file stops the build
            // here.
            var path = Path.Combine(AppContext.BaseDirectory, InputActionsFile);
            return InputActionAsset.FromJson(File.ReadAllText(path));
        }

        private static void BuildGround(Transform world)
        {
            // The ground: a large box whose top is at y = 0, on the Default layer.
            var ground = Object("Ground", world, new Vector3(0, -0.5f, 0));
            // 1400 m square, reaching ±700 m in X and Z, past the farthest path node at z = -550.
            Add<BoxCollider>(ground, ("size", new Vector3(1400, 1, 1400)), ("sharedMaterial", Snow));

            // A wall to the right of the spawn point, beside the path walked forward.
            var wall = Object("Wall", world, new Vector3(8, 1.5f, 10));
            // Spans x 7.5 to 8.5, y 0 to 3 and z 0 to 20, running forward from level with the
            // spawn point.
            Add<BoxCollider>(wall, ("size", new Vector3(1, 3, 20)));

            // A low ceiling to the left: the player stands up to 1.8 m, crouched 0.9 m; its underside is at 1.4 m.
            var ceiling = Object("Low Ceiling", world, new Vector3(-8, CeilingUnderside + 0.25f, 0));
            // Spans x -10 to -6 and z -2 to 2.
            Add<BoxCollider>(ceiling, ("size", new Vector3(4, 0.5f, 4)));
        }

        /// <summary>
        /// Looks up the action in the "Player" map. The true argument makes a missing action throw
        /// rather than return null.
        /// </summary>
        private static InputActionReference Ref(InputActionAsset asset, string action) =>
            InputActionReference.Create(asset.FindAction("Player/" + action, true));

        private static void BuildPlayer(Transform world, InputActionAsset asset)
        {
            var player = Object(PlayerName, world, SpawnPoint);
            player.tag = "Player";
            // Its own layer, which the ledge-climb probes leave out so that they see the world and not the capsule.
            LayerMask.SetLayerName(PlayerLayer, "Player");
            player.layer = PlayerLayer;

            // The character motor and its capsule (the capsule's bottom at the transform's origin).
            Add<CapsuleCollider>(player, ("radius", 0.35f), ("height", StandingHeight), ("center", new Vector3(0, StandingHeight / 2, 0)));
            // Steps up to 0.35 m and slopes up to 50° count as walkable.
            Add<KinematicCharacterMotor>(player, ("MaxStepHeight", 0.35f), ("MaxStableSlopeAngle", 50f));

            // The look transform at eye height, its head animator, and the camera in it.
            var head = Object("Head", player.transform, new Vector3(0, 1.6f, 0));
            var headAnimation = Object("Head Animation", head.transform);
            var headAnimator = Add<Animator>(headAnimation, ("runtimeAnimatorController", HeadAnimatorController()));
            var cameraObject = Object("Main Camera", headAnimation.transform);
            cameraObject.tag = "MainCamera";
            var camera = Add<Camera>(cameraObject, ("fieldOfView", 70f), ("nearClipPlane", 0.05f));

            var aimFlashlight = Object("Flashlight", cameraObject.transform, new Vector3(0.2f, -0.2f, 0.1f));
            var light = Add<Light>(aimFlashlight, ("type", LightType.Spot), ("range", 20f), ("spotAngle", 50f), ("intensity", 2f));
            // The spot light starts off.
            light.enabled = false;
            Add<PlayerFlashlight>(aimFlashlight);

            // Held items are parented here, 0.6 m ahead of the camera, through the interaction
            // module's holdParent.
            var holdPoint = Object("Hold Point", cameraObject.transform, new Vector3(0.25f, -0.25f, 0.6f));

            // Input, then the player itself, then its modules (the player initialises its modules in its Awake).
            Add<PlayerInputController>(player,
                ("source", PlayerInputController.InputSource.UserInput),
                ("playerActions", new PlayerInputController.InputActionRefs
                {
                    move = Ref(asset, "Move"),
                    look = Ref(asset, "Look"),
                    lookDelta = Ref(asset, "LookDelta"),
                    jump = Ref(asset, "Jump"),
                    run = Ref(asset, "Run"),
                    secondaryMoveState = Ref(asset, "SecondaryMoveState"),
                    crouch = Ref(asset, "Crouch"),
                    interact = Ref(asset, "Interact"),
                    dropItem = Ref(asset, "DropItem"),
                    throwItem = Ref(asset, "ThrowItem"),
                    scrollUp = Ref(asset, "ScrollUp"),
                    scrollDown = Ref(asset, "ScrollDown"),
                    flashlight = Ref(asset, "Flashlight"),
                }),
                ("jumpInput", new PlayerInputController.ButtonInput()),
                ("runInput", new PlayerInputController.ButtonInput()),
                ("crouchInput", new PlayerInputController.ButtonInput()),
                ("interactInput", new PlayerInputController.ButtonInput()),
                ("dropInput", new PlayerInputController.ButtonInput()),
                ("throwInput", new PlayerInputController.ButtonInput()),
                ("scrollUpInput", new PlayerInputController.ButtonInput()),
                ("scrollDownInput", new PlayerInputController.ButtonInput()),
                ("flashlightInput", new PlayerInputController.ButtonInput()));

            // Vertical look is clamped to ±85°, and the look input turns the head transform, which
            // carries the camera.
            Add<KCCPlayer>(player,
                ("canControl", true),
                ("walkSpeed", new MovementSpeed(3f, 2.5f, 2f)),
                ("mainCamera", camera),
                ("mouseLook", new MouseLook { lookTransform = head.transform, sensitivityScale = 0.2f, verticalLimits = new UnityEssentials.FloatRange(-85f, 85f), lookAtTarget = new UnityEssentials.NullableVector3() }),
                ("jumpSpeed", 4.5f),
                ("autoDestroyDuplicate", true));

            var movement = Add<PlayerMovementModule>(player, ("movementVelocityChangeSpeed", 4f));
            movement.running.Enabled = true;
            // The running speeds are higher than the walking ones and the secondary state's speeds
            // are lower, each given as three values.
            movement.running.movementSpeed = new MovementSpeed(5.5f, 4f, 3f);
            movement.secondaryMovementState.Enabled = true;
            movement.secondaryMovementState.movementSpeed = new MovementSpeed(1.5f, 1.5f, 1.5f);
            movement.crouching.Enabled = true;
            movement.crouching.crouchStanceChangeSpeed = 8f;
            movement.stamina.Enabled = true;
            movement.stamina.staminaRegenRate = 10f;
            movement.sliding.Enabled = true;
            // An empty array: no slope or material overrides for sliding.
            movement.sliding.physicMaterialThresholds = Array.Empty<PlayerMovementModule.Sliding.PhysicMaterialOverride>();
            movement.climbing.Enabled = true;
            movement.frameOfReference.Enabled = true;
            movement.rigidbodyFeedback.Enabled = true;
            movement.variableMovementSpeed.Enabled = true;

            // The body: its rig module comes before the head and audio modules, whose Init reads it.
            Add<PlayerRigAnimatorModule>(player,
                ("headSyncTransform", head.transform),
                ("footIKRaycastLayerMask", (LayerMask)1),
                ("ikTargets", new IKTargets()),
                ("headbobParametersToSync", new[]
                {
                    new AnimatorParameterSync { sourceParameterName = "speed_smoothed", targetParameterName = "speed", parameterType = AnimatorParameterSync.ParameterType.Float },
                    new AnimatorParameterSync { sourceParameterName = "running_state", targetParameterName = "moving_state", parameterType = AnimatorParameterSync.ParameterType.Float },
                }));
            Add<PlayerHeadAnimatorModule>(player, ("headBobIntensity", 1f));
            var materials = new UnityEssentials.Collections.SerializedDictionary<PhysicsMaterial, PlayerAudioModule.GroundMaterial>();
            materials[Snow] = PlayerAudioModule.GroundMaterial.Snow;
            materials[Metal] = PlayerAudioModule.GroundMaterial.Metal;
            // Only these two materials are mapped to footstep types.
            Add<PlayerAudioModule>(player, ("materialMappings", materials));

            var handTargetR = Object("Hand IK Target R", player.transform);
            var handTargetL = Object("Hand IK Target L", player.transform);
            // The hand IK targets are plain children of the player, and the interaction module
            // moves them.
            var interaction = Add<PlayerInteractionModule>(player);
            Set(interaction.itemHandling, "holdParent", holdPoint.transform);
            interaction.handIK.handIKTargetR = handTargetR.transform;
            interaction.handIK.handIKTargetL = handTargetL.transform;

            Add<PlayerZoomModule>(player);
            Add<PlayerStatsModule>(player);

            // Built after the modules and given the head transform as the look direction.
            BuildBody(player.transform, head.transform);
        }

        /// <summary>
        /// The character model: an animator with the body controller, its bones and the IK passes.
        /// </summary>
        private static void BuildBody(Transform player, Transform head)
        {
            // The feet sit at 0.95 - 0.88 = 0.07 m above the player's origin, and the eyes 0.1 m
            // ahead of the head bone.
            var body = Object("Body", player);
            var hips = Object("Hips", body.transform, new Vector3(0, 0.95f, 0));
            var spine = Object("Spine", hips.transform, new Vector3(0, 0.15f, 0));
            var chest = Object("Chest", spine.transform, new Vector3(0, 0.2f, 0));
            var neck = Object("Neck", chest.transform, new Vector3(0, 0.2f, 0));
            var headBone = Object("Head", neck.transform, new Vector3(0, 0.1f, 0));
            var eyes = Object("Eyes", headBone.transform, new Vector3(0, 0f, 0.1f));
            Object("LeftUpperArm", chest.transform, new Vector3(-0.2f, 0.15f, 0));
            Object("RightUpperArm", chest.transform, new Vector3(0.2f, 0.15f, 0));
            Object("LeftHand", chest.transform, new Vector3(-0.3f, -0.3f, 0));
            Object("RightHand", chest.transform, new Vector3(0.3f, -0.3f, 0));
            Object("LeftUpperLeg", hips.transform, new Vector3(-0.1f, -0.05f, 0));
            Object("RightUpperLeg", hips.transform, new Vector3(0.1f, -0.05f, 0));
            Object("LeftFoot", hips.transform, new Vector3(-0.1f, -0.88f, 0));
            Object("RightFoot", hips.transform, new Vector3(0.1f, -0.88f, 0));
            var leftFootTarget = Object("Left Foot IK Target", body.transform);
            var rightFootTarget = Object("Right Foot IK Target", body.transform);

            Add<Animator>(body, ("runtimeAnimatorController", BodyAnimatorController()));
            var character = Add<CharacterAnimationController>(body, ("hipsTransform", hips.transform));
            character.headLookIK.IKLayerName = "Base Layer";
            character.headLookIK.directionTransform = head;
            // Most of the look weight goes to the head (0.8) and some to the body (0.2), with none
            // to the eyes.
            character.headLookIK.weights = new CharacterAnimationController.LookAtWeights { totalWeight = 1, bodyWeight = 0.2f, headWeight = 0.8f, eyesWeight = 0, clampWeight = 0.5f };
            // The camera is not driven by the eyes: the look transform keeps its own height (crouching moves it).
            character.syncCameraIK.IKLayerName = "";
            character.syncCameraIK.eyePosition = eyes.transform;
            character.torsoTwistIK.IKLayerName = "Base Layer";
            character.handIK.IKLayerName = "Base Layer";
            character.footIK.IKLayerName = "Base Layer";
            // The same Default-only mask as the rig module's foot IK.
            character.footIK.raycastLayerMask = 1;
            character.footIK.leftFootTarget = leftFootTarget.transform;
            character.footIK.rightFootTarget = rightFootTarget.transform;
        }

        // What the body's animator controller declares: the parameters and layers CharacterAnimationController uses.
        private static AnimatorController BodyAnimatorController()
        {
            // Declares 15 float and 4 bool parameters. Only the base layer starts at full weight,
            // and the other four start at 0.
            var controller = new AnimatorController { name = "Player Body" };
            foreach (var name in new[] { "speed", "speed_smoothed", "running_state", "direction_x", "direction_z", "offset_x", "offset_y", "offset_z",
                                         "LeftFootIK", "RightFootIK", "custom_motion_speed",
                                         "hand_left_stretch", "hand_left_point", "hand_right_stretch", "hand_right_point" })
                controller.AddParameter(name, AnimatorControllerParameterType.Float);
            foreach (var name in new[] { "jumping", "sliding", "custom_motion_state", "custom_motion_no_transition" })
                controller.AddParameter(name, AnimatorControllerParameterType.Bool);
            controller.AddLayer("Base Layer", 1f, "Movement");
            controller.AddLayer("Crouch", 0f, "Crouch");
            controller.AddLayer("Custom Motion", 0f, "Custom Idle");
            controller.AddLayer("Left Hand Pose", 0f, "Left Hand Pose");
            controller.AddLayer("Right Hand Pose", 0f, "Right Hand Pose");
            return controller;
        }

        // What the head animator controller declares: the head bob, jump and land parameters.
        private static AnimatorController HeadAnimatorController()
        {
            // Declares 6 floats, 1 bool and 3 triggers. speed and moving_state are the targets of
            // the body's headbob sync.
            var controller = new AnimatorController { name = "Player Head" };
            foreach (var name in new[] { "bob_strength", "speed", "moving_state", "jump_strength", "hurt_level", "fatigue_level" })
                controller.AddParameter(name, AnimatorControllerParameterType.Float);
            controller.AddParameter("walk", AnimatorControllerParameterType.Bool);
            foreach (var name in new[] { "jump", "hit", "land" })
                controller.AddParameter(name, AnimatorControllerParameterType.Trigger);
            controller.AddLayer("Base Layer", 1f, "Movement");
            return controller;
        }

        /// <summary>
        /// The user interface: input hints, the book, the death screen and the crosshair.
        /// </summary>
        private static void BuildUserInterface(Transform world, InputActionAsset asset)
        {
            // The root of the canvas. The book and death screen below start hidden under it.
            var canvas = Object("User Interface", world);
            canvas.AddComponent<RectTransform>();
            canvas.AddComponent<CanvasGroup>();

            var hintsObject = Object("Input Hints", canvas.transform);
            hintsObject.AddComponent<RectTransform>();
            var hintsLabel = Object("Label", hintsObject.transform);
            hintsLabel.AddComponent<RectTransform>();
            // The hints label is a TextMeshPro UI text on a child object.
            var hints = Add<InputHintsUI>(hintsObject, ("label", (TMP_Text)hintsLabel.AddComponent<TextMeshProUGUI>()));

            var bookObject = Object("Book", canvas.transform);
            bookObject.AddComponent<RectTransform>();
            var bookGroup = bookObject.AddComponent<CanvasGroup>();
            bookGroup.alpha = 0;
            bookGroup.blocksRaycasts = false;
            // The book starts invisible and lets clicks and input pass through it.
            bookGroup.interactable = false;
            var page = Object("Page", bookObject.transform);
            page.AddComponent<RectTransform>();
            var pageImage = page.AddComponent<Image>();
            // The page image is off until the book shows a page.
            pageImage.enabled = false;
            // The book's hint set, "book_ui", pairs the scroll actions with page turning.
            var book = Add<BookUI>(bookObject,
                ("pageImage", pageImage),
                ("inputHints", new InputHintSet("book_ui",
                    new InputHint { action = Ref(asset, "ScrollDown"), text = "Next page" },
                    new InputHint { action = Ref(asset, "ScrollUp"), text = "Previous page" })));

            var deathObject = Object("Death Screen", canvas.transform);
            deathObject.AddComponent<RectTransform>();
            var deathGroup = deathObject.AddComponent<CanvasGroup>();
            deathGroup.alpha = 0;
            deathGroup.blocksRaycasts = false;
            // The death screen starts hidden and fades over 0.5 s.
            Add<MenuGroup>(deathObject, ("fadeDuration", 0.5f));
            var death = Add<DeathScreen>(deathObject);
            var deathText = Object("Text", deathObject.transform);
            deathText.AddComponent<RectTransform>();
            deathText.AddComponent<TextMeshProUGUI>().text = "You froze to death";
            // Its button loads the last save (or reloads the scene).
            var retry = Object("Load Last Save", deathObject.transform);
            retry.AddComponent<RectTransform>();
            // The button calls the death screen's LoadLastSave when clicked.
            retry.AddComponent<UnityEngine.UI.Button>().onClick.AddListener(death.LoadLastSave);
            var retryText = Object("Text", retry.transform);
            retryText.AddComponent<RectTransform>();
            retryText.AddComponent<TextMeshProUGUI>().text = "Load Last Save";

            var crosshair = Object("Crosshair", canvas.transform);
            crosshair.AddComponent<RectTransform>();
            crosshair.AddComponent<Image>();
            crosshair.AddComponent<Crosshair>();

            // Hands the hints, the book and the death screen to the single UserInterface on the
            // canvas.
            Add<UserInterface>(canvas, ("hints", hints), ("bookUI", book), ("deathScreen", death));
        }
    }
}
