using KinematicCharacterController;
using MiraRo.Players;
using UnityEngine;
using UnityEngine.StandIn;
using static MiraRo.Host.Scenes.SceneKit;

namespace MiraRo.Host.Scenes
{
    /// <summary>
    /// The vehicle as its prefab holds it: the body (rigidbody, wheels), the interior that rides with it (a PhysicsMover),
    /// the modules with their controls, lamps, gauges and screens, and the hand-cranked generator near by.
    /// </summary>
    public static partial class WorldVehicle
    {
        public static readonly Vector3 RootPosition = new Vector3(0, 0, -20);
        public static readonly Vector3 BarrierPosition = new Vector3(0, 0.5f, -12);

        // Layers: the body does not touch its own interior (which sits inside it).
        public const int VehicleLayer = 8;
        public const int InteriorLayer = 9;

        // Floor of the interior (local height of its top).
        public const float FloorHeight = 0.6f;

        /// <summary>
        /// Returns the vehicle's root object; its child "Interior" moves with the vehicle.
        /// </summary>
        public static GameObject Build(Transform world)
        {
            LayerMask.SetLayerName(VehicleLayer, "Vehicle");
            LayerMask.SetLayerName(InteriorLayer, "VehicleInterior");
            Physics.IgnoreLayerCollision(VehicleLayer, InteriorLayer);

            var root = Object("Vehicle Root", world, RootPosition);
            root.transform.localRotation = Quaternion.Euler(0, 180, 0);

            var body = BuildBody(root.transform, out var vehicle);
            var interior = BuildInterior(root.transform, vehicle, body);
            var parts = BuildModules(interior.transform, vehicle);
            Set(vehicle.Interior, "cockpitDoor", parts.CockpitDoor);
            Set(vehicle.Interior, "engineRoomDoor", parts.EngineRoomDoor);

            BuildGenerator(world);

            // A concrete block behind the vehicle: what a hard reverse runs into.
            var barrier = Object("Crash Barrier", world, BarrierPosition);
            Add<BoxCollider>(barrier, ("size", new Vector3(3f, 1f, 0.5f)));
            return root;
        }

        /// <summary>
        /// The body: a 2 t rigidbody with a chassis collider under the interior floor and four wheels.
        /// </summary>
        private static GameObject BuildBody(Transform root, out Vehicle vehicle)
        {
            var body = Object("Vehicle", root);
            body.layer = VehicleLayer;
            Add<Rigidbody>(body, ("m_Mass", 2000f), ("m_AngularDamping", 0.5f));
            var chassis = Add<BoxCollider>(body, ("size", new Vector3(2.4f, 0.15f, 5f)), ("center", new Vector3(0, 0.375f, 0)));

            Wheel MakeWheel(string name, float x, float z)
            {
                var go = Object(name, body.transform, new Vector3(x, 0.55f, z));
                go.layer = VehicleLayer;
                var collider = Add<WheelCollider>(go, ("m_Radius", 0.4f), ("m_SuspensionDistance", 0.3f));
                return Add<Wheel>(go, ("wheelCollider", collider));
            }
            var front = new[] { MakeWheel("Wheel FL", -1.1f, 1.7f), MakeWheel("Wheel FR", 1.1f, 1.7f) };
            var rear = new[] { MakeWheel("Wheel RL", -1.1f, -1.7f), MakeWheel("Wheel RR", 1.1f, -1.7f) };

            Object("Interior Sync Target", body.transform);

            vehicle = body.AddComponent<Vehicle>();
            Set(vehicle, "centerOfMass", new Vector3(0, 0.4f, 0));
            Set(vehicle, "frontWheels", front);
            Set(vehicle, "rearWheels", rear);
            // Full torque up to near top speed, none at it, braking beyond (reverse: the same mirrored, speeds are negative).
            Set(vehicle, "forwardGear", new Vehicle.Gear { topSpeed = 50, torqueCurve = new AnimationCurve(new Keyframe(0, 1), new Keyframe(0.9f, 0.8f), new Keyframe(1, 0), new Keyframe(1.2f, -1)) });
            Set(vehicle, "reverseGear", new Vehicle.Gear { topSpeed = 15, torqueCurve = new AnimationCurve(new Keyframe(-1.2f, -1), new Keyframe(-1, 0), new Keyframe(-0.9f, 0.8f), new Keyframe(0, 1)) });
            return body;
        }

        /// <summary>
        /// The interior: a kinematic mover that follows the body, with floor, walls, roof and the interior volume.
        /// </summary>
        private static GameObject BuildInterior(Transform root, Vehicle vehicle, GameObject body)
        {
            var interior = Object("Interior", root);
            interior.layer = InteriorLayer;
            Add<Rigidbody>(interior);
            Add<PhysicsMover>(interior);

            void Box(string name, Vector3 center, Vector3 size)
            {
                var go = Object(name, interior.transform, center);
                go.layer = InteriorLayer;
                Add<BoxCollider>(go, ("size", size));
            }
            Box("Floor", new Vector3(0, FloorHeight - 0.05f, 0), new Vector3(2.4f, 0.1f, 5f));
            Box("Roof", new Vector3(0, FloorHeight + 2.3f, 0), new Vector3(2.4f, 0.1f, 5f));
            Box("Wall Left", new Vector3(-1.25f, FloorHeight + 1.1f, 0), new Vector3(0.1f, 2.2f, 5f));
            Box("Wall Right", new Vector3(1.25f, FloorHeight + 1.1f, 0), new Vector3(0.1f, 2.2f, 5f));
            Box("Wall Front", new Vector3(0, FloorHeight + 1.1f, 2.55f), new Vector3(2.4f, 2.2f, 0.1f));
            // The back wall has a doorway (x -0.5..0.5) with a step below it.
            Box("Wall Back L", new Vector3(-0.85f, FloorHeight + 1.1f, -2.55f), new Vector3(0.7f, 2.2f, 0.1f));
            Box("Wall Back R", new Vector3(0.85f, FloorHeight + 1.1f, -2.55f), new Vector3(0.7f, 2.2f, 0.1f));
            Box("Step", new Vector3(0, 0.15f, -2.9f), new Vector3(1f, 0.3f, 0.6f));

            // The volume the player is "inside" in, and where the interior temperature applies.
            var area = Object("Interior Area", interior.transform, new Vector3(0, FloorHeight + 1.1f, 0));
            Add<AreaBox>(area, ("size", new Vector3(2.4f, 2.2f, 5f)));
            Add<InteriorArea>(area, ("type", InteriorArea.InteriorType.Vehicle));
            var temperatureArea = Add<TemperatureArea>(area, ("priority", 1));

            var shake = Object("Camera Shake", interior.transform, new Vector3(0, 1.6f, 0));
            var shakeSource = Add<CameraShakeSource>(shake, ("intensity", 0f));

            var vi = Add<VehicleInterior>(interior,
                ("vehicle", vehicle),
                ("syncTarget", body.transform.Find("Interior Sync Target")),
                ("cameraShakeSource", shakeSource),
                ("engineStartShakeAnim", new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.2f, 1), new Keyframe(1f, 0))),
                ("engineStopShakeAnim", new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.2f, 0.6f), new Keyframe(0.8f, 0))),
                ("collisionShakeAnim", new AnimationCurve(new Keyframe(0, 1), new Keyframe(0.5f, 0))),
                ("fixedTemperature", new UnityEssentials.NullableFloat(false, 0)),
                ("temperatureArea", temperatureArea));
            Set(vehicle, "vehicleInterior", vi);
            return interior;
        }

        // An animator controller with the parameters the game sets.
        internal static AnimatorController Controller(string name, params (string name, AnimatorControllerParameterType type)[] parameters)
        {
            var controller = new AnimatorController { name = name };
            foreach (var (parameter, type) in parameters)
                controller.AddParameter(parameter, type);
            controller.AddLayer("Base Layer", 1f, "Idle");
            return controller;
        }
    }
}
