// Stand-in for the input backend the engine feeds the Input System from: the host sets key, button, mouse-delta and scroll states; devices take them at each frame start.
using System;
using UnityEngine.InputSystem;

namespace UnityEngine.StandIn
{
    public static class InputState
    {
        public static Keyboard Keyboard { get; private set; } = new Keyboard();
        public static Mouse Mouse { get; private set; } = new Mouse();
        public static Gamepad Gamepad { get; private set; } = new Gamepad();

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void Register()
        {
            Keyboard = new Keyboard();
            Mouse = new Mouse();
            Gamepad = new Gamepad();
            Cursor.Reset();
            EngineRuntime.FrameStart += OnFrameStart;
        }

        // First thing each frame: devices take the states the host set, so edge states (pressed/released this frame) hold for this frame.
        private static void OnFrameStart()
        {
            Keyboard.CommitFrame();
            Mouse.CommitFrame();
            Gamepad.CommitFrame();
            GuiRecorder.BeginFrame();
            UiInput.ProcessPendingClicks();
        }

        public static void SetKey(Key key, bool pressed) => Keyboard[key].raw = pressed ? 1f : 0f;

        public static bool IsKeyDown(Key key) => Keyboard[key].raw > 0f;

        // name: "LeftButton", "RightButton" or "MiddleButton" (any case); false if there is no such button.
        public static bool SetMouseButton(string name, bool pressed)
        {
            var control = Mouse.Resolve(name) as InputSystem.Controls.ButtonControl;
            if (control == null) return false;
            control.raw = pressed ? 1f : 0f;
            return true;
        }

        public static void AddMouseDelta(Vector2 delta) => Mouse.delta.raw += delta;

        public static void AddScroll(Vector2 scroll) => Mouse.scroll.raw += scroll;

        // Screen position in the Input System's convention (pixels from the bottom-left corner).
        public static void SetMousePosition(Vector2 position) => Mouse.position.raw = position;

        // Keys pressed at this frame's start (for IMGUI key events).
        internal static void ForEachKeyPressedThisFrame(Action<Key> action)
        {
            foreach (Key key in Enum.GetValues(typeof(Key)))
            {
                if (key == Key.None || key == Key.IMESelected) continue;
                if (Keyboard[key].wasPressedThisFrame) action(key);
            }
        }
    }
}
