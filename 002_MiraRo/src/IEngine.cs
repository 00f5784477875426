/*
 * Read-only engine state: revs and their maximum, starter charge, ignition, gear, load, speed and
 * boost.
 */
namespace MiraRo
{
    public interface IEngine
    {
        public float RPM { get; }
        public float MaxRPM { get; }
        public float NormalizedStarterCharge { get; }
        public bool IgnitionState { get; }
        public int Gear { get; }
        public float EngineLoad { get; }
        public float SpeedKmH { get; }
        public float BoostAmount { get; }
    }
}
