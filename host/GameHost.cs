using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using MiraRo.Host.Scenes;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.StandIn;
using UnityEngine.UI;

namespace MiraRo.Host
{
    using Button = UnityEngine.UI.Button;

    /// <summary>
    /// Does the engine's part for a built game: boots the engine stand-in with the game's scenes, runs frames and
    /// turns commands (keys, mouse, clicks, screen) into input. Tests drive the game through it as the command line does.
    /// </summary>
    public sealed class GameHost
    {
        public const float FrameTime = 1f / 60f;

        private static GameHost current;
        private readonly List<string> log = new List<string>();
        private bool quitCommand;

        private GameHost() { }

        /// <summary>
        /// Log lines received since boot, as "[Log] message", "[Warning] message"...
        /// </summary>
        public IReadOnlyList<string> Log => log;

        /// <summary>
        /// True once the run has ended: the quit command or Application.Quit.
        /// </summary>
        public bool Quit => quitCommand || EngineRuntime.QuitRequested;

        /// <summary>
        /// Boots the engine stand-in on the data folder (default: data/ beside the program), loads the named scene
        /// (default: scene 0, the main menu) and runs one frame.
        /// </summary>
        public static GameHost Boot(string dataFolder = null, string scene = null)
        {
            dataFolder ??= Path.Combine(AppContext.BaseDirectory, "data");
            Directory.CreateDirectory(dataFolder);

            EngineRuntime.ClearScenes();
            EngineRuntime.RegisterScene(MainMenuScene.Name, MainMenuScene.Build);
            EngineRuntime.RegisterScene(WorldScene.Name, WorldScene.Build);

            var host = new GameHost();
            current = host;
            // The host's own assembly goes in too, so that CaptureLog subscribes as soon as boot has cleared the log event.
            EngineRuntime.Boot(dataFolder, scene, Assembly.Load("MiraRo"), Assembly.Load("EditorAnnotations.Runtime"), typeof(GameHost).Assembly);

            host.RunFrames(1);
            return host;
        }

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void CaptureLog() => Application.logMessageReceived += OnLogMessage;

        private static void OnLogMessage(string message, string stackTrace, LogType type) =>
            current?.log.Add($"[{type}] {message}");

        /// <summary>
        /// Whether the line holds a command (not blank, not a # comment).
        /// </summary>
        public static bool IsCommand(string line) =>
            !string.IsNullOrWhiteSpace(line) && !line.TrimStart().StartsWith("#");

        /// <summary>
        /// Runs one command line and returns the text it prints (empty if none).
        /// </summary>
        public string Run(string commandLine)
        {
            if (!IsCommand(commandLine)) return "";
            var line = commandLine.Trim();
            int space = line.IndexOfAny(new[] { ' ', '\t' });
            var command = (space < 0 ? line : line.Substring(0, space)).ToLowerInvariant();
            var rest = space < 0 ? "" : line.Substring(space + 1).Trim();
            var args = rest.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);

            try
            {
                switch (command)
                {
                    case "wait":
                        RunFrames((int)Math.Round(Number(args, 0) / FrameTime));
                        return "";
                    case "down":
                        return SetButton(args, true);
                    case "up":
                        return SetButton(args, false);
                    case "press":
                    {
                        var error = SetButton(args, true);
                        if (error.Length > 0) return error;
                        RunFrames(1);
                        SetButton(args, false);
                        RunFrames(1);
                        return "";
                    }
                    case "hold":
                    {
                        var error = SetButton(args, true);
                        if (error.Length > 0) return error;
                        RunFrames((int)Math.Round(Number(args, 1) / FrameTime));
                        SetButton(args, false);
                        RunFrames(1);
                        return "";
                    }
                    case "look":
                        InputState.AddMouseDelta(new Vector2(Number(args, 0), Number(args, 1)));
                        RunFrames(1);
                        return "";
                    case "scroll":
                        InputState.AddScroll(new Vector2(0, Number(args, 0)));
                        RunFrames(1);
                        return "";
                    case "click":
                        return Click(rest.Trim('"'));
                    case "slide":
                        return Slide(args);
                    case "screen":
                        return Screen();
                    case "quit":
                        quitCommand = true;
                        return "";
                    default:
                        return $"Unknown command: {command}";
                }
            }
            catch (FormatException)
            {
                return $"Bad arguments for {command}: {rest}";
            }
            catch (IndexOutOfRangeException)
            {
                return $"Missing arguments for {command}";
            }
        }

        private static float Number(string[] args, int index) =>
            float.Parse(args[index], NumberStyles.Float, CultureInfo.InvariantCulture);

        private void RunFrames(int count)
        {
            for (int i = 0; i < count && !EngineRuntime.QuitRequested; i++)
                EngineRuntime.RunFrame(FrameTime);
        }

        // A keyboard key by its Input System name (W, Space, LeftShift, F2, Digit1...), or LeftButton/RightButton/MiddleButton.
        private static string SetButton(string[] args, bool pressed)
        {
            if (args.Length == 0) return "Missing key name";
            var name = args[0];
            if (name.EndsWith("Button", StringComparison.OrdinalIgnoreCase))
                return InputState.SetMouseButton(name, pressed) ? "" : $"Unknown mouse button: {name}";
            if (!Enum.TryParse(name, true, out Key key) || key == Key.None || !Enum.IsDefined(typeof(Key), key) || char.IsDigit(name[0]))
                return $"Unknown key: {name}";
            InputState.SetKey(key, pressed);
            return "";
        }

        // An IMGUI button or toggle drawn last frame, else a UI Button on screen whose text is TEXT.
        private string Click(string text)
        {
            if (text.Length == 0) return "Missing button text";
            var item = GuiRecorder.Items.FirstOrDefault(i => i.Visible && (i.Kind == GuiItemKind.Button || i.Kind == GuiItemKind.Toggle) && i.Text.Trim() == text);
            if (item != null)
            {
                GuiRecorder.ClickAt(item.Rect.center);
                // The click is delivered in the first frame; the engine repaints after it, so a second frame draws the result.
                RunFrames(2);
                return "";
            }

            var buttons = UnityEngine.Object.FindObjectsByType<Button>(FindObjectsSortMode.InstanceID)
                .Where(b => b.GetComponentsInChildren<TMP_Text>().Any(t => t.text != null && t.text.Trim() == text))
                .ToList();
            var button = buttons.FirstOrDefault(UiInput.CanReach);
            if (button == null)
                return buttons.Count > 0 ? $"The button '{text}' is not on screen" : $"No button '{text}' on screen";
            bool interactable = UiInput.CanClick(button);
            UiInput.Click(button);
            RunFrames(1);
            return interactable ? "" : $"The button '{text}' is not interactable";
        }

        // A UI Slider on screen whose object name is NAME (the words before VALUE) is set to VALUE, as a drag would.
        private string Slide(string[] args)
        {
            float value = Number(args, args.Length - 1);
            var name = string.Join(" ", args.Take(args.Length - 1));
            if (name.Length == 0) return "Missing slider name";
            var sliders = UnityEngine.Object.FindObjectsByType<Slider>(FindObjectsSortMode.InstanceID).Where(s => s.name == name).ToList();
            var slider = sliders.FirstOrDefault(UiInput.CanReach);
            if (slider == null)
                return sliders.Count > 0 ? $"The slider '{name}' is not on screen" : $"No slider '{name}' on screen";
            if (!UiInput.CanClick(slider)) return $"The slider '{name}' is not interactable";
            slider.value = value;
            RunFrames(1);
            return "";
        }

        // What IMGUI drew last frame, then the UI texts and sliders on screen.
        private static string Screen()
        {
            var sb = new StringBuilder();
            foreach (var item in GuiRecorder.Items)
            {
                if (!item.Visible || item.Kind == GuiItemKind.Texture) continue;
                if (string.IsNullOrWhiteSpace(item.Text) && item.Kind != GuiItemKind.Button && item.Kind != GuiItemKind.Toggle) continue;
                AppendItem(sb, item.ToString());
            }
            foreach (var text in UnityEngine.Object.FindObjectsByType<TMP_Text>(FindObjectsSortMode.InstanceID))
            {
                if (string.IsNullOrWhiteSpace(text.text) || !UiInput.IsShown(text)) continue;
                var kind = text.GetComponentInParent<Button>() ? "ui button" : text is TextMeshPro ? "world text" : "ui text";
                AppendItem(sb, $"[{kind}] {text.text}");
            }
            foreach (var slider in UnityEngine.Object.FindObjectsByType<Slider>(FindObjectsSortMode.InstanceID))
                if (UiInput.IsShown(slider))
                    AppendItem(sb, $"[ui slider] {slider.name} {slider.value.ToString("0.00", CultureInfo.InvariantCulture)}");
            return sb.Length == 0 ? "(nothing on screen)" : sb.ToString().TrimEnd('\n');
        }

        // Multi-line texts continue on indented lines.
        private static void AppendItem(StringBuilder sb, string line)
        {
            var parts = line.TrimEnd('\n', '\r').Split('\n');
            sb.Append(parts[0].TrimEnd('\r')).Append('\n');
            for (int i = 1; i < parts.Length; i++)
                sb.Append("    ").Append(parts[i].TrimEnd('\r')).Append('\n');
        }
    }
}
