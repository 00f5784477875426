/*
 * Saves a PNG screenshot when F2 is pressed this frame, at four times resolution while Alt is
 * held, into a Screenshots folder under the path PersistentFileUtility resolves.
 */
using System.IO;
using UnityEssentials;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;

namespace MiraRo
{
    public static class Screenshots
    {
        [Update]
        public static void Update()
        {
            if (Keyboard.current[Key.F2].wasPressedThisFrame)
            {
                var scale = 1;
                if (Keyboard.current.altKey.isPressed)
                    scale = 4;
                CaptureScreenshot(scale);
            }
        }

        public static void CaptureScreenshot(int scale = 1)
        {
            var now = System.DateTime.Now;
            // Date parts are unpadded (2:05:09 gives "2.5.9"), and two captures within one second
            // get the same name.
            var name = $"Screenshot_{now.Year}-{now.Month}-{now.Day}_{now.Hour}.{now.Minute}.{now.Second}.png";
            var path = PersistentFileUtility.GetDefaultFullPath(Path.Combine("Screenshots", name));
            // Creates the folder if it is missing and does nothing if it exists.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            UnityEngine.ScreenCapture.CaptureScreenshot(path, scale);
        }
    }
}
