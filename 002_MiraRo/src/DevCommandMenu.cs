/*
 * Builds a developer command menu from all methods tagged with DevCommandAttribute, found by
 * reflection at startup and arranged into a category tree by splitting each name on '/'. Update
 * runs from the player loop: it counts frames for the FPS readout, opens or closes the menu, and
 * fires keybound commands while the menu is closed. OnGUI draws the chosen debug overlay lines
 * every frame. While the menu is open, it also draws top-level items, the open category's children
 * and the overlay toggles. Keybinds are made by hovering a command button and pressing a key.
 */
using MiraRo.Players;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEssentials;
using UnityEssentials.PlayerLoop;

namespace MiraRo
{
    public static class DevCommandMenu
    {
        private const string KeybindsEditorPref = "DevMenuKeybinds";
        
        /// <summary>
        /// Maps each full command path to its method. Update looks commands up here by the path
        /// stored in a keybind.
        /// </summary>
        private static Dictionary<string, MethodInfo> commands = new();
        /// <summary>
        /// Top-level items in insertion order. Each CategoryItem holds its own children list, so
        /// this is the root of the tree.
        /// </summary>
        private static List<TreeItem> menuTree = new();

        /// <summary>
        /// Bit set of overlay lines to show, changed only by FlagToggle. While it is None,
        /// GatherDebugInfo returns an empty string.
        /// </summary>
        private static DebugScreenInfo visibleDebugItems = DebugScreenInfo.None;
        private static StringBuilder debugInfoBuilder = new();
        /// <summary>
        /// Ticks on the interval passed here. Update divides the frame count by the same 0.5 when
        /// it ticks.
        /// </summary>
        private static RepeatTimer fpsUpdateTimer = RepeatTimer.Create(0.5f);
        private static float currentFPS = 0;
        private static int accumulatedFrames = 0;

        /// <summary>
        /// One command path per key. BindKeyToCommand also removes a command's old key, so a
        /// command has at most one key.
        /// </summary>
        private static Dictionary<Key, string> commandKeybinds = new();
        private static bool menuOpen = false;

        private static Vector2 scrollPosition = Vector2.zero;
        /// <summary>
        /// Category whose children fill the second menu column. Null means the second column is
        /// empty.
        /// </summary>
        private static CategoryItem openCategory = null;

        /// <summary>
        /// Passed as the token to both AddUnlockRequest and RemoveUnlockRequest, so the menu's
        /// request is added and removed by the same object.
        /// </summary>
        private static object cursorUnlocker = new();

        public static bool IsMenuOpen => menuOpen;

        /// <summary>
        /// Pauses time while the menu is open. Each open or close resets the scroll position and
        /// collapses any open category.
        /// </summary>
        public static void SetMenuOpen(bool open)
        {
            TimeScaleController.Paused = open;
            menuOpen = open;
            scrollPosition = Vector2.zero;
            openCategory = null;
            
            if (open)
                CursorLockController.AddUnlockRequest(cursorUnlocker);
            else
                CursorLockController.RemoveUnlockRequest(cursorUnlocker);
        }

        /// <summary>
        /// Runs once at startup. It fills the command map and the tree before hooking Update and
        /// OnGUI, so neither handler sees an empty menu.
        /// </summary>
        [RuntimeInitializeOnLoadMethod]
        static void Initialize()
        {
            // Sorted by ascending priority before insertion. Items are appended at each tree
            // level, so a priority of 10 appears above the default of 100 within the same
            // category.
            foreach (var method in ReflectionUtility
                .GetMethodsWithAttribute<DevCommandAttribute>(true, true, true)
                .OrderBy(m => m.GetCustomAttribute<DevCommandAttribute>().priority))
            {
                var attribute = method.GetCustomAttribute<DevCommandAttribute>();
                var name = attribute.name;
                
                // Two methods with the same name make Dictionary.Add throw, which stops the rest
                // of the startup scan.
                commands.Add(attribute.name, method);
                InsertItem(name, method);
            }

            UpdateLoop.OnGUI += OnGUI;
            UpdateLoop.Update += Update;
        }
        
        /// <summary>
        /// Walks the tree one path segment at a time, creating items that are missing. For example,
        /// "Vehicle/Refuel" on an empty tree adds a CategoryItem "Vehicle" at the top level and
        /// then a CommandItem "Refuel" inside it.
        /// </summary>
        static void InsertItem(string path, MethodInfo method)
        {
            var parts = path.Split('/');
            var treeLevel = menuTree;
            
            for (int i = 0; i < parts.Length; i++)
            {
                var part = parts[i];
                // Matches only the name at the current level, so the same segment name can exist
                // under different categories.
                var existingItem = treeLevel.FirstOrDefault(item => item.name == part);

                if (existingItem == null)
                {
                    // Only the last segment becomes a command, and it keeps the full path so
                    // keybinds can refer to it.
                    if (i == parts.Length - 1)
                    {
                        var item = new CommandItem(part, path, method);
                        treeLevel.Add(item);
                    }
                    else
                    {
                        var item = new CategoryItem(part);
                        treeLevel.Add(item);
                        // Once a new category is created, its children list is empty, so the
                        // remaining segments all take this creation branch.
                        treeLevel = item.children;
                    }
                    continue;
                }
                
                // An existing category is descended into. An existing command in the middle of the
                // path logs an error and abandons the insertion.
                if (existingItem is CategoryItem category)
                    treeLevel = category.children;
                else
                {
                    Debug.LogError($"Path conflict: {part} is already a command.");
                    break;
                }
            }
        }
        
        static void Update()
        {
            // Counts every rendered frame, using unscaled time so the readout keeps working while
            // the menu pauses time. For example, 30 frames counted when the timer ticks gives 30 /
            // 0.5 = 60 FPS.
            accumulatedFrames++;
            if (fpsUpdateTimer.Update(Time.unscaledDeltaTime))
            {
                currentFPS = accumulatedFrames / 0.5f;
                accumulatedFrames = 0;
            }

            // Tab alone closes an open menu, but opening it also needs Right Shift held down.
            bool shouldOpenMenu = Keyboard.current.tabKey.wasPressedThisFrame;
            if (!menuOpen) shouldOpenMenu &= Keyboard.current.rightShiftKey.isPressed;
            if (shouldOpenMenu) SetMenuOpen(!menuOpen);

            // Checked after the Tab toggle, so a frame that closed the menu with Tab skips this
            // step.
            if (Keyboard.current.escapeKey.wasPressedThisFrame && menuOpen)
                SetMenuOpen(false);

            if (!IsMenuOpen)
            {
                // Iterates over a copy because an invoked command may change the keybinds
                // (ClearAllKeybinds, for example), and changing a dictionary during foreach
                // throws.
                foreach (var kvp in commandKeybinds.ToArray())
                {
                    if (Keyboard.current[kvp.Key].wasPressedThisFrame && commands.TryGetValue(kvp.Value, out var method))
                    {
                        // The method is invoked with no target and no arguments, so a bound
                        // command must be static and parameterless.
                        try
                        {
                            method.Invoke(null, null);
                        }
                        finally
                        {
                            SetMenuOpen(false);
                        }
                    }
                }
            }
        }

        static void OnGUI()
        {
            // The overlay is drawn whether or not the menu is open.
            DrawDebugInfo();

            if (menuOpen)
                DrawMenu();
        }

        static void DrawDebugInfo()
        {
            var text = GatherDebugInfo();
            GUI.Label(new Rect(10, 10, Screen.width - 20, Screen.height - 20), text);
        }
        
        static string GatherDebugInfo()
        {
            // Returns early so no label text is built when every overlay line is switched off.
            if (visibleDebugItems == DebugScreenInfo.None)
                return string.Empty;

            // The builder is shared and reused, so it is cleared on each call before the selected
            // lines are appended in a fixed order.
            debugInfoBuilder.Clear();
            
            void Line(string text) => debugInfoBuilder.AppendLine(text);
            
            if ((visibleDebugItems & DebugScreenInfo.FPS) != 0)
            {
                int intFPS = (int)currentFPS;
                Line($"FPS: {intFPS}");
            }
            
            if ((visibleDebugItems & DebugScreenInfo.Resolution) != 0)
            {
                // The refresh rate is stored as a ratio. For example, 60000 / 1001 is shown as
                // about 59.94 Hz.
                float refreshRate = (float)Screen.currentResolution.refreshRateRatio.numerator /
                                    Screen.currentResolution.refreshRateRatio.denominator;
                Line($"Resolution: {Screen.width}x{Screen.height} @ {refreshRate}Hz");
            }
            
            if ((visibleDebugItems & DebugScreenInfo.GameTime) != 0)
            {
                string dayTime = WorldTimeController.Instance ? WorldTimeController.Instance.DayTime.ToString() : "N/A";
                Line($"Time: {Time.time:F2} | World: {dayTime} | TimeScale: {Time.timeScale:F2}x");
            }
            
            if ((visibleDebugItems & DebugScreenInfo.PlayerHealth) != 0)
            {
                // Each player or vehicle line falls back to "N/A" when its instance is missing, so
                // the overlay can be drawn before those objects exist.
                var playerStats = Player.LocalInstance ? Player.LocalInstance.GetModule<PlayerStatsModule>() : null;
                if (!playerStats)
                    Line("Player HP: N/A");
                else
                {
                    string healthText = playerStats.Health.ToString("F2");
                    if (playerStats.Invincible)
                        healthText += " (INV)";
                    Line($"Player HP: {healthText}");
                }
            }

            if ((visibleDebugItems & DebugScreenInfo.PlayerTemperature) != 0)
            {
                var playerStats = Player.LocalInstance ? Player.LocalInstance.GetModule<PlayerStatsModule>() : null;
                if (!playerStats)
                    Line("Player Temp: N/A");
                else
                {
                    string envTemp = playerStats.EnvironmentTemperature.ToString("F2");
                    string deltaTemp = playerStats.TemperatureDelta.ToString("F2");
                    Line($"Env. Temp: {envTemp}°C | Delta: {deltaTemp}°C");
                }
            }

            if ((visibleDebugItems & DebugScreenInfo.VehicleSpeed) != 0)
            {
                var vehicle = Vehicle.Instance;
                if (!vehicle)
                    Line("Vehicle Speed: N/A");
                else
                {
                    float forwardSpeed = vehicle.ForwardVelocityKmH;
                    float forwardTrend = vehicle.ForwardVelocityTrendKmH;
                    
                    string text = $"Vehicle Speed: {forwardSpeed:F2} km/h | Trend: {forwardTrend:F2} km/h";
                    // The note is added only when a local player exists and its position is
                    // outside the vehicle interior.
                    if (Player.LocalInstance && !vehicle.Interior.IsInside(Player.LocalInstance.transform.position))
                        text += " (Player Outside)";
                    
                    Line(text);
                }
            }
            
            if ((visibleDebugItems & DebugScreenInfo.VehicleEngineState) != 0)
            {
                var vehicle = Vehicle.Instance;
                if (!vehicle)
                    Line("Vehicle State: N/A");
                else
                {
                    var fuelStorage = vehicle.GetModule<FuelStorage>();
                    
                    string fuelText = fuelStorage.NormalizedFuelAmount.ToString("P0");
                    var engine = vehicle.GetModule<Engine>();
                    string engineText = engine.engineIsIgnited ? "ON" : "OFF";
                    string enginePressureText = engine.NormalizedEnginePressure.ToString("P0");

                    string boostChargeText = engine.BoostCharge.ToString("P0");
                    if (engine.BoostActive)
                        boostChargeText += " (ACTIVE)";
                    
                    Line($"Fuel: {fuelText} | Engine: {engineText} | Press.: {enginePressureText} | Boost: {boostChargeText}");
                }
            }
            
            if ((visibleDebugItems & DebugScreenInfo.VehiclePowerState) != 0)
            {
                var vehicle = Vehicle.Instance;
                if (!vehicle)
                    Line("Vehicle Power: N/A");
                else
                {
                    var powerStorage = vehicle.GetModule<PowerStorage>();
                    string powerText = powerStorage.NormalizedStoredPower.ToString("P0");
                    Line($"Power: {powerText}");
                }
            }
            
            return debugInfoBuilder.ToString();
        }

        static void DrawMenu()
        {
            GUI.color = Color.black.WithAlpha(0.7f);
            GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), Texture2D.whiteTexture);
            GUI.color = Color.white;
            
            GUILayout.BeginHorizontal();
            {
                // The left column lists the top-level items inside a scroll view whose offset is
                // reset on each open.
                scrollPosition = GUILayout.BeginScrollView(scrollPosition);
                GUILayout.BeginVertical();
                {
                    // Buttons are drawn in tree order. GetLastRect returns the rectangle of the
                    // button just drawn, which the key check below tests against the mouse.
                    foreach (var item in menuTree)
                    {
                        if (GUILayout.Button(item.DisplayName, GUILayout.Width(200)))
                            item.OnClick();

                        var rect = GUILayoutUtility.GetLastRect();
                        var e = Event.current;
                        // A key press over a command button binds that key. Presses over
                        // categories, and keys outside the bindable set, fall through.
                        if (e != null && e.type == EventType.KeyDown && IsBindableKey(e.keyCode))
                        {
                            if (rect.Contains(e.mousePosition))
                            {
                                if (item is CommandItem commandItem)
                                {
                                    BindKeyToCommand(e.keyCode.ToKey(), commandItem.fullPath);
                                    // Consumes the event so the same key press does not act again
                                    // later in this GUI pass.
                                    e.Use();
                                }
                            }
                        }
                    }
                }
                GUILayout.EndVertical();
                GUILayout.EndScrollView();
                
                // The second column mirrors the first for the open category's children, with the
                // same hover-to-bind handling.
                GUILayout.BeginVertical();
                {
                    if (openCategory != null)
                    {
                        foreach (var item in openCategory.children)
                        {
                            if (GUILayout.Button(item.DisplayName, GUILayout.Width(200)))
                                item.OnClick();

                            var rect = GUILayoutUtility.GetLastRect();
                            var e = Event.current;
                            if (e != null && e.type == EventType.KeyDown && IsBindableKey(e.keyCode))
                            {
                                if (rect.Contains(e.mousePosition))
                                {
                                    if (item is CommandItem commandItem)
                                    {
                                        BindKeyToCommand(e.keyCode.ToKey(), commandItem.fullPath);
                                        e.Use();
                                    }
                                }
                            }
                        }
                    }
                }
                GUILayout.EndVertical();
            }
            GUILayout.EndHorizontal();
            
            // Overlay toggles sit in a 150-pixel strip at the right edge, pushed to the bottom by
            // the flexible space.
            GUILayout.BeginArea(new Rect(Screen.width - 160, 10, 150, Screen.height - 20));
            {
                GUILayout.BeginVertical();
                GUILayout.FlexibleSpace();
                GUILayout.Label("Debug Overlay");
                FlagToggle(DebugScreenInfo.FPS);
                FlagToggle(DebugScreenInfo.Resolution);
                FlagToggle(DebugScreenInfo.GameTime);
                FlagToggle(DebugScreenInfo.PlayerHealth);
                FlagToggle(DebugScreenInfo.PlayerTemperature);
                FlagToggle(DebugScreenInfo.VehicleSpeed);
                FlagToggle(DebugScreenInfo.VehicleEngineState);
                FlagToggle(DebugScreenInfo.VehiclePowerState);
                FlagToggle(DebugScreenInfo.UserIdleTime);
                GUILayout.EndVertical();
            }
            GUILayout.EndArea();
            DevConsole.OnGUI();
        }

        /// <summary>
        /// Draws one checkbox and sets or clears only this flag's bit when the user changes it.
        /// </summary>
        static void FlagToggle(DebugScreenInfo flag)
        {
            bool value = (visibleDebugItems & flag) != 0;
            // Resets the changed flag so that GUI.changed afterwards reflects only this toggle.
            GUI.changed = false;
            value = GUILayout.Toggle(value, flag.ToString());
            if (GUI.changed)
            {
                if (value)
                    visibleDebugItems |= flag;
                else
                    visibleDebugItems &= ~flag;
            }
        }

        /// <summary>
        /// Allows F3 through F12 and the number-row keys 0 through 9.
        /// </summary>
        static bool IsBindableKey(KeyCode key)
        {
            return key >= KeyCode.F3 && key <= KeyCode.F12 ||
                   key >= KeyCode.Alpha0 && key <= KeyCode.Alpha9;
        }

        /// <summary>
        /// Linear scan over the bindings. It returns Key.None when the command has no key.
        /// </summary>
        static Key GetBoundKeyForCommand(string fullPath)
        {
            foreach (var kvp in commandKeybinds)
                if (kvp.Value == fullPath)
                    return kvp.Key;
            return Key.None;
        }

        /// <summary>
        /// Keeps the map one-to-one between keys and commands. For example, with A on F3, pressing
        /// F5 over A removes F3 and sets F5 to A.
        /// </summary>
        static void BindKeyToCommand(Key key, string fullPath)
        {
            // Pressing a command's own key again removes the binding, so the same key toggles it.
            if (commandKeybinds.TryGetValue(key, out var existing) && existing == fullPath)
            {
                commandKeybinds.Remove(key);
                return;
            }
            
            // Frees the key from whichever command held it before.
            if (commandKeybinds.ContainsKey(key))
                commandKeybinds.Remove(key);
            
            // FirstOrDefault returns a default pair with a null Value when nothing matches, which
            // the check below treats as no previous binding.
            var previousEntry = commandKeybinds.FirstOrDefault(kv => kv.Value == fullPath);
            if (!string.IsNullOrEmpty(previousEntry.Value))
                commandKeybinds.Remove(previousEntry.Key);
            
            commandKeybinds[key] = fullPath;
        }

        public static void ClearAllKeybinds()
        {
            commandKeybinds.Clear();
        }

        /// <summary>
        /// Each member is a single distinct bit, so members combine with | and are tested with
        /// &amp;.
        /// </summary>
        [Flags]
        enum DebugScreenInfo
        {
            None = 0,
            FPS = 0x000001,
            Resolution = 0b000010,
            GameTime = 0b000100,
            PlayerHealth = 0b100000000,
            PlayerTemperature = 0b1000000000,
            VehicleSpeed = 0b00000000000000010000000000000000,
            VehicleEngineState = 0b00000000000000100000000000000000,
            VehiclePowerState = 0b00000000000001000000000000000000,
            UserIdleTime = 0b00000001000000000000000000000000
        }
        
        /// <summary>
        /// Base class for menu tree nodes. The button label comes from DisplayName and the button
        /// action from OnClick.
        /// </summary>
        abstract class TreeItem
        {
            public readonly string name;
            public virtual string DisplayName => name;
            
            protected TreeItem(string name)
            {
                this.name = name;
            }

            public abstract void OnClick();
        }
        
        class CommandItem : TreeItem
        {
            public MethodInfo method; 
            public readonly string fullPath;
            public CommandItem(string name, string fullPath, MethodInfo method) : base(name)
            {
                this.method = method;
                this.fullPath = fullPath;
            }

            public override string DisplayName
            {
                get
                {
                    // Appends the bound key, for example "Refuel [F5]". This is looked up on every
                    // draw, so a rebind shows up on the next frame.
                    var boundKey = DevCommandMenu.GetBoundKeyForCommand(fullPath);
                    if (boundKey == Key.None)
                        return name;
                    return $"{name} [{boundKey.ToString()}]";
                }
            }

            public override void OnClick() => Execute();

            /// <summary>
            /// The menu closes even if the command throws. Invoke wraps any exception in a
            /// TargetInvocationException, which still propagates.
            /// </summary>
            public void Execute()
            {
                try
                {
                    method.Invoke(null, null);
                }
                finally
                {
                    DevCommandMenu.SetMenuOpen(false);
                }
            }
        }
        
        class CategoryItem : TreeItem
        {
            /// <summary>
            /// The trailing " &gt;" marks the item as a category rather than a command.
            /// </summary>
            public override string DisplayName => name + " >";
            
            public List<TreeItem> children = new();
            
            public CategoryItem(string name) : base(name) { }

            /// <summary>
            /// Clicking the open category closes it. Clicking any other category replaces the
            /// second column with its children.
            /// </summary>
            public override void OnClick()
            {
                if (DevCommandMenu.openCategory == this)
                    DevCommandMenu.openCategory = null;
                else
                    DevCommandMenu.openCategory = this;
            }
        }
    }
}
