/*
 * Holds one gesture record for each pairing of zoom, pan or orbit with one of four input modes,
 * built once in the static constructor and read through Get. Applying a mode stores only that
 * mode's zoom record and its name in UserSettings. CurrentMode turns the stored name back into an
 * InputMode, and on its first read may promote an older PlayerPrefs value into UserSettings.
 * CurrentModeOrDefault and GetIconSpriteName both build on these lookups.
 */
using UnityEngine;
using System.Collections.Generic;

namespace CyneRa.Legacy
{
    /// <summary>
    /// Maps the four input modes the player sees in the picker
    /// (Touch / Trackpad / Mouse w/ Wheel / Mouse w/o Wheel) onto
    /// the gesture option records for zoom, pan and orbit.
    /// </summary>
    public static class GestureOptionTable
    {
        /// <summary>
        /// Each action gets a left and a right variant of one modifier key: Control for zoom, Alt
        /// for pan, Shift for orbit.
        /// </summary>
        public const KeyCode ZoomKeyCode = KeyCode.LeftControl;
        public const KeyCode ZoomKeyCode2 = KeyCode.RightControl;
        public const KeyCode PanKeyCode = KeyCode.LeftAlt;
        public const KeyCode PanKeyCode2 = KeyCode.RightAlt;
        public const KeyCode OrbitKeyCode = KeyCode.LeftShift;
        public const KeyCode OrbitKeyCode2 = KeyCode.RightShift;

        /// <summary>
        /// Member names are saved as text through nameof and read back with Enum.TryParse, so
        /// renaming a member stops saved choices from parsing.
        /// </summary>
        public enum InputMode
        {
            Touch,
            Trackpad,
            MouseWithWheel,
            MouseWithoutWheel,
        }

        /// <summary>
        /// Used with InputMode as a tuple key, so each action and mode pair has exactly one record.
        /// </summary>
        public enum InputAction
        {
            Zoom,
            Pan,
            Orbit,
        }

        /// <summary>
        /// Gesture option for every action and input mode.
        /// </summary>
        public static readonly IReadOnlyDictionary<(InputAction, InputMode), InputSelector.GestureOption> Table;

        static GestureOptionTable()
        {
            // The dictionary is filled completely before it is published through Table, so readers
            // never see a partly built table.
            var dict = new Dictionary<(InputAction, InputMode), InputSelector.GestureOption>();

            // Touch records turn off videos, leave videoPrefix empty and set hasMacVariants to
            // false; zoom and pan use an empty customAnim.
            dict[(InputAction.Zoom, InputMode.Touch)] = new InputSelector.GestureOption
            {
                name = nameof(InputMode.Touch),
                key = "PopupTutorialZoom1Other",
                prefabName = "pinchZoom",
                hasVideos = false,
                customInt = false,
                customAnim = "",
                videoPrefix = "",
                hasMacVariants = false,
                iconName = "64px_Input_Touchscreen"
            };

            // Trackpad records for all three actions share the prefab, video prefix and flags, and
            // differ only in their key.
            dict[(InputAction.Zoom, InputMode.Trackpad)] = new InputSelector.GestureOption
            {
                name = nameof(InputMode.Trackpad),
                key = "InputZoomTrackpad",
                prefabName = "intDrag",
                hasVideos = true,
                customInt = true,
                customAnim = "",
                videoPrefix = "videos/input/Trackpad_",
                hasMacVariants = true,
                iconName = "64px_Input_Trackpad"
            };

            dict[(InputAction.Zoom, InputMode.MouseWithWheel)] = new InputSelector.GestureOption
            {
                name = nameof(InputMode.MouseWithWheel),
                key = "InputZoomMouseWithWheel",
                prefabName = "mouseScrollWheel",
                hasVideos = true,
                customInt = false,
                customAnim = "",
                videoPrefix = "videos/input/Mouse_Wheel_",
                hasMacVariants = false,
                iconName = "64px_Input_Mouse"
            };

            dict[(InputAction.Zoom, InputMode.MouseWithoutWheel)] = new InputSelector.GestureOption
            {
                name = nameof(InputMode.MouseWithoutWheel),
                key = "InputZoomMouseNoWheel",
                prefabName = "mouseNoWheelDrag",
                hasVideos = true,
                customInt = true,
                customAnim = "",
                videoPrefix = "videos/input/Mouse_No-Wheel_",
                hasMacVariants = true,
                iconName = "64px_Input_Mouse"
            };

            dict[(InputAction.Pan, InputMode.Touch)] = new InputSelector.GestureOption
            {
                name = nameof(InputMode.Touch),
                key = "PopupTutorialPan1Other",
                prefabName = "twoFingerPan",
                hasVideos = false,
                customInt = false,
                customAnim = "",
                videoPrefix = "",
                hasMacVariants = false,
                iconName = "64px_Input_Touchscreen"
            };

            dict[(InputAction.Pan, InputMode.Trackpad)] = new InputSelector.GestureOption
            {
                name = nameof(InputMode.Trackpad),
                key = "InputPanTrackpad",
                prefabName = "intDrag",
                hasVideos = true,
                customInt = true,
                customAnim = "",
                videoPrefix = "videos/input/Trackpad_",
                hasMacVariants = true,
                iconName = "64px_Input_Trackpad"
            };

            dict[(InputAction.Pan, InputMode.MouseWithWheel)] = new InputSelector.GestureOption
            {
                name = nameof(InputMode.MouseWithWheel),
                key = "InputPanMouseWithWheel",
                prefabName = "mouseScrollWheel",
                hasVideos = true,
                customInt = false,
                customAnim = "",
                videoPrefix = "videos/input/Mouse_Wheel_",
                hasMacVariants = false,
                iconName = "64px_Input_Mouse"
            };

            dict[(InputAction.Pan, InputMode.MouseWithoutWheel)] = new InputSelector.GestureOption
            {
                name = nameof(InputMode.MouseWithoutWheel),
                key = "InputPanMouseNoWheel",
                prefabName = "mouseNoWheelDrag",
                hasVideos = true,
                customInt = true,
                customAnim = "",
                videoPrefix = "videos/input/Mouse_No-Wheel_",
                hasMacVariants = true,
                iconName = "64px_Input_Mouse"
            };

            // Orbit on touch is the only record with a non-empty customAnim.
            dict[(InputAction.Orbit, InputMode.Touch)] = new InputSelector.GestureOption
            {
                name = nameof(InputMode.Touch),
                key = "PopupTutorialCandy2Touch",
                prefabName = "orbitFinger",
                hasVideos = false,
                customInt = false,
                customAnim = "glove_drag_orbit_anim",
                videoPrefix = "",
                hasMacVariants = false,
                iconName = "64px_Input_Touchscreen"
            };

            dict[(InputAction.Orbit, InputMode.Trackpad)] = new InputSelector.GestureOption
            {
                name = nameof(InputMode.Trackpad),
                key = "InputOrbitTrackpad",
                prefabName = "intDrag",
                hasVideos = true,
                customInt = true,
                customAnim = "",
                videoPrefix = "videos/input/Trackpad_",
                hasMacVariants = true,
                iconName = "64px_Input_Trackpad"
            };

            // Both mouse modes share one key and prefab for orbit, and only the video prefix tells
            // them apart.
            dict[(InputAction.Orbit, InputMode.MouseWithWheel)] = new InputSelector.GestureOption
            {
                name = nameof(InputMode.MouseWithWheel),
                key = "PopupTutorialCandy2Mouse",
                prefabName = "orbitFinger",
                hasVideos = true,
                customInt = false,
                customAnim = "",
                videoPrefix = "videos/input/Mouse_Wheel_",
                hasMacVariants = false,
                iconName = "64px_Input_Mouse"
            };

            // Unlike zoom and pan for this mode, orbit sets customInt and hasMacVariants to false.
            dict[(InputAction.Orbit, InputMode.MouseWithoutWheel)] = new InputSelector.GestureOption
            {
                name = nameof(InputMode.MouseWithoutWheel),
                key = "PopupTutorialCandy2Mouse",
                prefabName = "orbitFinger",
                hasVideos = true,
                customInt = false,
                customAnim = "",
                videoPrefix = "videos/input/Mouse_No-Wheel_",
                hasMacVariants = false,
                iconName = "64px_Input_Mouse"
            };

            // All twelve pairs (3 actions × 4 modes) are filled, so a lookup misses only for a
            // value outside the declared enum members.
            Table = dict;
        }

        public static InputSelector.GestureOption Get(InputAction action, InputMode mode)
        {
            // Returns null instead of throwing on a missing pair. For example, a mode cast from an
            // out-of-range int finds no record.
            return Table.TryGetValue((action, mode), out var opt) ? opt : null;
        }

        /// <summary>
        /// Apply the user's chosen input mode by storing its zoom option
        /// in UserSettings.
        /// </summary>
        public static void ApplyMode(InputMode mode)
        {
            // Only the zoom record is stored. It stands for the whole mode because pan and orbit
            // records are found again through the same mode.
            var zoom = Get(InputAction.Zoom, mode);
            if (zoom == null)
            {
                Debug.LogError($"GestureOptionTable.ApplyMode: no record for mode {mode}");
                return;
            }
            // The record and its name are written together, and the name always equals
            // nameof(mode), so CurrentMode can parse it back.
            UserSettings.selectedGesture = zoom;
            // For example, MouseWithWheel stores "MouseWithWheel", which Enum.TryParse turns back
            // into MouseWithWheel.
            UserSettings.selectedGestureName = zoom.name;
        }

        public static void ApplyMode(string modeName)
        {
            // Enum.TryParse is case-sensitive here and also accepts numeric text. "2" becomes
            // MouseWithWheel, while an out-of-range number parses but then fails the lookup and
            // logs an error.
            if (System.Enum.TryParse(modeName, out InputMode mode))
            {
                ApplyMode(mode);
                return;
            }
            Debug.LogError($"GestureOptionTable.ApplyMode: unknown mode name '{modeName}'");
        }

        /// <summary>
        /// The mode stored in UserSettings, or null if the user has not
        /// committed to one yet (and there is no PlayerPrefs fallback either).
        /// Callers that just want a value should use CurrentModeOrDefault.
        /// </summary>
        public static InputMode? CurrentMode
        {
            get
            {
                // A non-empty stored name wins, and PlayerPrefs is then never read.
                var name = UserSettings.selectedGestureName;
                if (string.IsNullOrEmpty(name))
                {
                    // Migration for users who committed via PlayerPrefs. Reads the
                    // old raw InputMode key and promotes it into UserSettings.
                    var legacy = PlayerPrefs.GetString("SelectedInputMode", "");
                    // An empty or unparsable PlayerPrefs value leaves the mode null.
                    if (!string.IsNullOrEmpty(legacy) && System.Enum.TryParse(legacy, out InputMode legacyParsed))
                    {
                        // This getter has a side effect: it writes UserSettings, so later reads
                        // take the stored-name branch and skip PlayerPrefs.
                        ApplyMode(legacyParsed);
                        return legacyParsed;
                    }
                    return null;
                }
                // A stored name that no longer matches a member returns null instead of falling
                // back to PlayerPrefs.
                if (System.Enum.TryParse(name, out InputMode parsed)) return parsed;
                return null;
            }
        }

        /// <summary>
        /// First-run fallback when nothing has been committed yet.
        /// </summary>
        public static InputMode DefaultMode => InputMode.MouseWithoutWheel;

        /// <summary>
        /// Convenience: <see cref="CurrentMode"/> falling back to
        /// <see cref="DefaultMode"/> for first-run players.
        /// </summary>
        public static InputMode CurrentModeOrDefault => CurrentMode ?? DefaultMode;

        /// <summary>
        /// Sprite name the gesture button should display for the given mode.
        /// </summary>
        public static string GetIconSpriteName(InputMode mode)
        {
            // Every action uses the same icon within a mode, so reading it from the zoom record
            // gives the same sprite as reading pan or orbit.
            var zoom = Get(InputAction.Zoom, mode);
            return zoom == null ? null : zoom.iconName;
        }
    }
}
