/*
 * Snapshot of one play session rebuilt from an AnalyticsForm. The constructor reads each field by
 * a fixed string key with a typed Get, covering session length and end cause plus player and
 * vehicle state.
 */
using SimpleAnalytics;
using UnityEngine;

namespace MiraRo
{
    public class GameAnalyticsData
    {
        public float playTime;
        public SessionEndCause endCause;

        public Vector3 playerPosition;
        public Vector2 playerRotation;
        public float playerHealth;

        public Vector3 vehiclePosition;
        public Vector3 vehicleRotation;
        public float vehicleFuel;
        public float vehicleHullDurability;
        public bool vehicleEngineState;
        public bool vehicleGeneratorState;
        public float vehicleBattery;
        public int vehicleRadiatorStage;
        public bool vehicleRadiatorState;

        public GameAnalyticsData(AnalyticsForm form)
        {
            playTime = form.Get<float>("play_time");
            // The end cause is read as an int and cast to SessionEndCause, so the stored number
            // must match that enum's values.
            endCause = (SessionEndCause)form.Get<int>("end_cause");

            playerPosition = form.Get<Vector3>("player_pos");
            playerRotation = form.Get<Vector2>("player_rot");
            playerHealth = form.Get<float>("player_health");

            vehiclePosition = form.Get<Vector3>("vehicle_pos");
            vehicleRotation = form.Get<Vector3>("vehicle_rot");
            vehicleFuel = form.Get<float>("vehicle_fuel");
            vehicleHullDurability = form.Get<float>("vehicle_hull_durability");
            vehicleEngineState = form.Get<bool>("vehicle_engine_state");
            vehicleGeneratorState = form.Get<bool>("vehicle_generator_state");
            vehicleBattery = form.Get<float>("vehicle_battery");
            vehicleRadiatorStage = form.Get<int>("vehicle_radiator_stage");
            // This field's key is vehicle_radiator_on, unlike the _state suffix used for the other
            // booleans.
            vehicleRadiatorState = form.Get<bool>("vehicle_radiator_on");
        }
    }
}
