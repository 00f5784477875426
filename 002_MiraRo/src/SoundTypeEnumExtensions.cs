/*
 * Maps detent, door and button sound types, together with open or close and press or release, to
 * FMOD event paths. Values without a mapping return null. It also turns a path into an
 * EventReference.
 */
using FMODUnity;

namespace MiraRo
{
    public static class SoundTypeEnumExtensions
    {
        /// <summary>
        /// Any DetentSoundType value other than the three listed returns null.
        /// </summary>
        public static string GetSoundEvent(this DetentSoundType t) => t switch
        {
            DetentSoundType.Default => "event:/Shots/VHControlsDetent",
            DetentSoundType.Steering => "event:/Shots/VHControlsSteeringDetent",
            DetentSoundType.GearShifter => "event:/Shots/VHEngineGearSwitch",
            _ => null,
        };

        /// <summary>
        /// open selects the opening path and false selects the closing one. Any type not listed
        /// returns null for both.
        /// </summary>
        public static string GetSoundEvent(this DoorSoundType t, bool open) => t switch
        {
            DoorSoundType.Vehicle => open ? "event:/Shots/VHInsideDoorOpen" : "event:/Shots/VHInsideDoorClose",
            DoorSoundType.Airlock => open ? "event:/Shots/VHDoorOpen" : "event:/Shots/VHDoorClose",
            DoorSoundType.Interior => open ? "event:/Shots/CheckpointDoorOpen 2" : "event:/Shots/CheckpointDoorClose 2",
            DoorSoundType.CheckpointGate => open ? "event:/Shots/BigGateOpen" : "event:/Shots/BigGateClose",
            _ => null,
        };

        /// <summary>
        /// press selects the push path and false selects the release path. Any size not listed
        /// returns null.
        /// </summary>
        public static string GetSoundEvent(this ButtonSoundType t, bool press) => t switch
        {
            ButtonSoundType.Small => press ? "event:/Shots/VHControlsButtonSPush" : "event:/Shots/VHControlsButtonSRelease",
            ButtonSoundType.Medium => press ? "event:/Shots/VHControlsButtonMPush" : "event:/Shots/VHControlsButtonMRelease",
            ButtonSoundType.Large => press ? "event:/Shots/VHControlsButtonLPush" : "event:/Shots/VHControlsButtonLRelease",
            _ => null,
        };

        /// <summary>
        /// The path is resolved through the FMOD runtime manager.
        /// </summary>
        public static EventReference ToEventReference(this string path) =>
            RuntimeManager.PathToEventReference(path);
    }
}
