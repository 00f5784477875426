/*
 * Developer-console entries that save to or load from slots 1 through 5 through SaveManager, with
 * each save named after its slot, plus one entry that reloads the current session's last save.
 * None of them touch slot 0, the slot PerformAutosave opens a session on when none exists.
 */
namespace MiraRo.Serialization
{
    public static class SaveCommands
    {
        [DevCommand("Save/Slot 1")]
        private static void SaveSlot1() => SaveManager.Save(1, "Slot 1");

        [DevCommand("Save/Slot 2")]
        private static void SaveSlot2() => SaveManager.Save(2, "Slot 2");

        [DevCommand("Save/Slot 3")]
        private static void SaveSlot3() => SaveManager.Save(3, "Slot 3");

        [DevCommand("Save/Slot 4")]
        private static void SaveSlot4() => SaveManager.Save(4, "Slot 4");

        [DevCommand("Save/Slot 5")]
        private static void SaveSlot5() => SaveManager.Save(5, "Slot 5");

        [DevCommand("Load/Slot 1")]
        private static void LoadSlot1() => SaveManager.Load(1);

        [DevCommand("Load/Slot 2")]
        private static void LoadSlot2() => SaveManager.Load(2);

        [DevCommand("Load/Slot 3")]
        private static void LoadSlot3() => SaveManager.Load(3);

        [DevCommand("Load/Slot 4")]
        private static void LoadSlot4() => SaveManager.Load(4);

        [DevCommand("Load/Slot 5")]
        private static void LoadSlot5() => SaveManager.Load(5);

        /// <summary>
        /// Nothing happens when no session has been created yet; the true argument is interpreted
        /// by SaveSession.
        /// </summary>
        [DevCommand("Load Last Save")]
        private static void LoadLastSave() => SaveManager.CurrentSession?.LoadLastSave(true);
    }
}
