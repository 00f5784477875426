using System;
using System.IO;
using System.Reflection;
using MiraRo.Host;

namespace MiraRo.Tests
{
    /// <summary>
    /// Boots the host on a fresh temporary data folder, as the command line does.
    /// </summary>
    public static class TestHost
    {
        public static GameHost Boot(string scene = null)
        {
            // A new run of the program starts with its statics fresh: the time scale a failed test can leave behind, and the
            // dev menu's command tables, which a second boot would find filled (DevCommandMenu.cs:82 throws and the menu is
            // never hooked).
            TimeScaleController.Paused = false;
            TimeScaleController.CustomTimeScale = 1f;
            const BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Static;
            foreach (var name in new[] { "commands", "menuTree", "commandKeybinds" })
            {
                var field = typeof(DevCommandMenu).GetField(name, flags);
                field.SetValue(null, Activator.CreateInstance(field.FieldType));
            }
            typeof(DevCommandMenu).GetField("menuOpen", flags).SetValue(null, false);
            string folder = Path.Combine(Path.GetTempPath(), "miraro-tests", Path.GetRandomFileName());
            return GameHost.Boot(folder, scene);
        }
    }
}
