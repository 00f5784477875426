/*
 * Holds the string names FMOD uses to find events, snapshots and global parameters, plus three
 * enums that pick sound variants. FMOD resolves an event or snapshot by its exact path, so each
 * constant must match the path in the FMOD project character for character, including case and
 * spaces. Event paths start with event:/ and snapshot paths with snapshot:/, while global
 * parameters are plain names with no prefix.
 */
namespace MiraRo
{
    using UnityEngine;
    using UnityEssentials;

    /// <summary>
    /// Small, Medium and Large share their initial letter with the S, M and L button events below;
    /// None is 0, which an unassigned field of this type holds.
    /// </summary>
    public enum ButtonSoundType
    {
        None, Small, Medium, Large
    }
    /// <summary>
    /// None is 0 and so is the value of any field of this type left unset; the other names sit
    /// beside the detent, steering detent and gear switch events.
    /// </summary>
    public enum DetentSoundType
    {
        None, Default, Steering, GearShifter
    }
    /// <summary>
    /// None is 0, the default for an unset field, so a door without an explicit choice selects no
    /// door sound.
    /// </summary>
    public enum DoorSoundType
    {
        None, Vehicle, Airlock, Interior, CheckpointGate
    }
    /// <summary>
    /// Each constant name is the path after event:/ with slashes turned into underscores, so the
    /// part before the first underscore names the top folder in the FMOD project.
    /// </summary>
    public static class FMODEventNames
    {
        /// <summary>
        /// Nested folders and spaces both become underscores in the constant name, as in
        /// Shots_menu_MenuHover and Shots_CheckpointDoorClose_2, while the string keeps the real
        /// path.
        /// </summary>
        public const string Loops_Ambience = "event:/Loops/Ambience";
        public const string Loops_DeathStinger = "event:/Loops/DeathStinger";
        public const string Loops_PLFreezing = "event:/Loops/PLFreezing";
        public const string Loops_Refuel = "event:/Loops/Refuel";
        public const string Loops_VHAlarm = "event:/Loops/VHAlarm";
        public const string Loops_VHCardReader = "event:/Loops/VHCardReader";
        public const string Loops_VHControlsSpringLever = "event:/Loops/VHControlsSpringLever";
        public const string Loops_VHEngine = "event:/Loops/VHEngine";
        public const string Loops_VHEngineV2 = "event:/Loops/VHEngineV2";
        public const string Loops_VHEngineV2Brake = "event:/Loops/VHEngineV2Brake";
        public const string Loops_VHEngineV2Wheels = "event:/Loops/VHEngineV2Wheels";
        public const string Loops_VHModulesEngineActive = "event:/Loops/VHModulesEngineActive";
        public const string Loops_VHModulesLightsActive = "event:/Loops/VHModulesLightsActive";
        public const string Loops_VHModulesRadiatorActive = "event:/Loops/VHModulesRadiatorActive";
        public const string Loops_VHPowerGenerator = "event:/Loops/VHPowerGenerator";
        public const string Loops_VHPumpLever = "event:/Loops/VHPumpLever";
        public const string Loops_VHRadioNoise = "event:/Loops/VHRadioNoise";
        public const string Loops_VHRumbling = "event:/Loops/VHRumbling";
        /// <summary>
        /// Mus, StolenMusic and Test sit directly under event:/ with no folder, so their constant
        /// names carry no prefix.
        /// </summary>
        public const string Mus = "event:/Mus";
        public const string Music_AllMusic = "event:/Music/AllMusic";
        /// <summary>
        /// Death is both the folder and the event name here, hence the doubled Death in the
        /// constant.
        /// </summary>
        public const string Music_Death_Death = "event:/Music/Death/Death";
        public const string Radio_RDVoice = "event:/Radio/RDVoice";
        public const string Shots_BigGateClose = "event:/Shots/BigGateClose";
        public const string Shots_BigGateOpen = "event:/Shots/BigGateOpen";
        public const string Shots_BookClose = "event:/Shots/BookClose";
        public const string Shots_BookOpen = "event:/Shots/BookOpen";
        public const string Shots_BookPageFlip = "event:/Shots/BookPageFlip";
        /// <summary>
        /// The path keeps the space before 2; because FMOD matches the string exactly, removing the
        /// space would refer to a different event.
        /// </summary>
        public const string Shots_CheckpointDoorClose_2 = "event:/Shots/CheckpointDoorClose 2";
        public const string Shots_CheckpointDoorOpen_2 = "event:/Shots/CheckpointDoorOpen 2";
        public const string Shots_menu_MenuHover = "event:/Shots/menu/MenuHover";
        public const string Shots_menu_MenuSelect = "event:/Shots/menu/MenuSelect";
        public const string Shots_menu_MenuStart = "event:/Shots/menu/MenuStart";
        public const string Shots_PathSelectorSelect = "event:/Shots/PathSelectorSelect";
        public const string Shots_PathSelectorSuccess = "event:/Shots/PathSelectorSuccess";
        public const string Shots_PLFlashlightOff = "event:/Shots/PLFlashlightOff";
        public const string Shots_PLFlashlightOn = "event:/Shots/PLFlashlightOn";
        public const string Shots_PLPropDrop = "event:/Shots/PLPropDrop";
        public const string Shots_PLPropGrab = "event:/Shots/PLPropGrab";
        public const string Shots_PLStepsCrouch = "event:/Shots/PLStepsCrouch";
        public const string Shots_PLStepsJump = "event:/Shots/PLStepsJump";
        public const string Shots_PLStepsLand = "event:/Shots/PLStepsLand";
        public const string Shots_PLStepsRun = "event:/Shots/PLStepsRun";
        public const string Shots_PLStepsWalk = "event:/Shots/PLStepsWalk";
        public const string Shots_VehicleRepair = "event:/Shots/VehicleRepair";
        public const string Shots_VHCardInsert = "event:/Shots/VHCardInsert";
        public const string Shots_VHComputerOff = "event:/Shots/VHComputerOff";
        public const string Shots_VHComputerOn = "event:/Shots/VHComputerOn";
        public const string Shots_VHComputerSelect = "event:/Shots/VHComputerSelect";
        /// <summary>
        /// Button events come as push and release pairs for each size letter L, M and S, six
        /// constants in all.
        /// </summary>
        public const string Shots_VHControlsButtonLPush = "event:/Shots/VHControlsButtonLPush";
        public const string Shots_VHControlsButtonLRelease = "event:/Shots/VHControlsButtonLRelease";
        public const string Shots_VHControlsButtonMPush = "event:/Shots/VHControlsButtonMPush";
        public const string Shots_VHControlsButtonMRelease = "event:/Shots/VHControlsButtonMRelease";
        public const string Shots_VHControlsButtonSPush = "event:/Shots/VHControlsButtonSPush";
        public const string Shots_VHControlsButtonSRelease = "event:/Shots/VHControlsButtonSRelease";
        public const string Shots_VHControlsDetent = "event:/Shots/VHControlsDetent";
        /// <summary>
        /// Dial ticks exist only in M and S sizes; there is no L dial tick.
        /// </summary>
        public const string Shots_VHControlsDialTickM = "event:/Shots/VHControlsDialTickM";
        public const string Shots_VHControlsDialTickS = "event:/Shots/VHControlsDialTickS";
        public const string Shots_VHControlsSteeringDetent = "event:/Shots/VHControlsSteeringDetent";
        /// <summary>
        /// Switch events come as On and Off pairs for the M and S sizes.
        /// </summary>
        public const string Shots_VHControlsSwitchMOff = "event:/Shots/VHControlsSwitchMOff";
        public const string Shots_VHControlsSwitchMOn = "event:/Shots/VHControlsSwitchMOn";
        public const string Shots_VHControlsSwitchSOff = "event:/Shots/VHControlsSwitchSOff";
        public const string Shots_VHControlsSwitchSOn = "event:/Shots/VHControlsSwitchSOn";
        public const string Shots_VHDoorClose = "event:/Shots/VHDoorClose";
        public const string Shots_VHDoorOpen = "event:/Shots/VHDoorOpen";
        public const string Shots_VHEngineGearSwitch = "event:/Shots/VHEngineGearSwitch";
        public const string Shots_VHImpact = "event:/Shots/VHImpact";
        public const string Shots_VHInsideDoorClose = "event:/Shots/VHInsideDoorClose";
        public const string Shots_VHInsideDoorOpen = "event:/Shots/VHInsideDoorOpen";
        public const string Shots_VHModulesAutopilotOffError = "event:/Shots/VHModulesAutopilotOffError";
        public const string Shots_VHModulesAutopilotOffError2 = "event:/Shots/VHModulesAutopilotOffError2";
        public const string Shots_VHModulesAutopilotOn = "event:/Shots/VHModulesAutopilotOn";
        public const string Shots_VHModulesEngineTurnOff = "event:/Shots/VHModulesEngineTurnOff";
        public const string Shots_VHModulesEngineTurnOn = "event:/Shots/VHModulesEngineTurnOn";
        public const string Shots_VHModulesRadiatorTurnOnOff = "event:/Shots/VHModulesRadiatorTurnOnOff";
        public const string StolenMusic = "event:/StolenMusic";
        public const string Test = "event:/Test";
    }
    /// <summary>
    /// Global parameters are looked up by bare name; PlayerHealth and G_PlayerHealth are two
    /// separate names, so each refers to its own parameter.
    /// </summary>
    public static class FMODGlobalParameterNames
    {
        public const string IsCold = "IsCold";
        public const string Death = "Death";
        public const string Location = "Location";
        public const string G_PlayerHealth = "G_PlayerHealth";
        public const string MasterVolume = "MasterVolume";
        public const string MusicFocus = "MusicFocus";
        public const string MusicState = "MusicState";
        public const string PlayerHealth = "PlayerHealth";
        public const string AudioFadeout = "AudioFadeout";
    }
    /// <summary>
    /// Snapshot paths use the snapshot:/ prefix rather than event:/, which is how FMOD tells
    /// snapshots apart from events.
    /// </summary>
    public static class FMODSnapshotNames
    {
        public const string Outside = "snapshot:/Outside";
        public const string Inside = "snapshot:/Inside";
        public const string Checkpoint = "snapshot:/Checkpoint";
    }
}
