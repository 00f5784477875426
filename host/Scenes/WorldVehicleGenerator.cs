/*
 * Builds the hand-cranked generator that WorldVehicle.Build places in the world, reusing the
 * lever, button, lamp, door and animator-controller helpers from the vehicle's other files. The
 * crank, start button and lamps feed one GeneratorEngine, which is also handed the shed door and
 * shed light. Two audio emitters on the engine object are shared by GeneratorEngine and
 * GeneratorEngineSound.
 */
using FMODUnity;
using UnityEngine;
using UnityEssentials;
using static MiraRo.Host.Scenes.SceneKit;

namespace MiraRo.Host.Scenes
{
    public static partial class WorldVehicle
    {
        public static readonly Vector3 GeneratorPosition = new Vector3(14, 0, -8);

        /// <summary>
        /// The hand-cranked generator beside the path: a crank lever and a start button at eye height facing +Z, a status
        /// lamp, the shed door it unlocks and opens and the shed light it turns on once running.
        /// </summary>
        private static void BuildGenerator(Transform world)
        {
            var root = Object("Hand Generator", world, GeneratorPosition);
            Add<BoxCollider>(Object("Generator Housing", root.transform, new Vector3(0, 0.5f, 0.4f)), ("size", new Vector3(1.2f, 1f, 0.6f)));

            // The generator stands on the ground, not on the vehicle floor, so the panel uses
            // EyeHeight alone rather than PanelHeight.
            var panel = Object("Generator Panel", root.transform, new Vector3(0, EyeHeight, 0)).transform;
            var crank = MakeLever("Generator Crank", panel, new Vector3(-0.2f, 0, 0), AxisDirection.Positive_Y, 0f);
            // MakeLever gives a disabled spring; this one springs the crank back to 0 after each
            // pull.
            Set(crank, "spring", NewSpring(0f));
            var start = MakeButton("Generator Start", panel, new Vector3(0.2f, 0, 0));
            var status = MakeLamp("Generator Status Lamp", panel, new Vector3(0.2f, 0.25f, 0));

            // Locked and in Manual mode, so the player cannot open it; it reaches the generator
            // below as doorToOpen.
            var door = MakeDoor("Generator Shed Door", root.transform, new Vector3(0, 1f, 1.2f), Door.ControlMode.Manual, true);
            Set(door, "soundType", DoorSoundType.Interior);
            var light = MakeLamp("Generator Shed Light", root.transform, new Vector3(0, 2.5f, 1.2f));

            var engineGo = Object("Generator Engine", root.transform);
            var emitter = Add<AudioEmitter>(engineGo, ("eventReference", EventReference.Find("event:/Loops/HandGenerator")));
            // The crank loop plays from a child object, apart from the engine loop;
            // GeneratorEngineSound gets both emitters.
            var charger = Add<AudioEmitter>(Object("Generator Charger", engineGo.transform), ("eventReference", EventReference.Find("event:/Loops/HandGeneratorCrank")));
            var generator = Add<GeneratorEngine>(engineGo, ("starterLever", crank), ("starterButton", start),
                ("lamps", new[] { MakeLamp("Generator Crank Lamp", panel, new Vector3(-0.2f, 0.25f, 0)) }), ("statusLamp", status),
                ("animator", Add<Animator>(engineGo, ("runtimeAnimatorController", Controller("Generator Engine", ("engineIgnited", AnimatorControllerParameterType.Bool))))),
                ("canStop", true), ("soundEmitter", emitter), ("doorToOpen", door), ("lampToTurnOn", light));
            Add<GeneratorEngineSound>(engineGo, ("generatorEngine", generator), ("emitter", emitter), ("chargerEmitter", charger));
        }
    }
}
