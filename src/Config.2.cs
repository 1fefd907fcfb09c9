/*
 * Declares the mod's BepInEx settings and binds them to the plugin's config file in one Bind call.
 * Bind must run before any entry is read, because each property is unset until then. Entries fall
 * into General, Compatibility, Zoom and Internal sections, and the zoom floats carry acceptable
 * ranges. Changing the default zoom distance at runtime immediately resets the current spectate
 * zoom.
 */
using BepInEx.Configuration;

namespace BasedSpectate;

internal static class Config
{
    /// <summary>
    /// Reapplied while alive and on the first dead frame, and held every frame while
    /// EnableModeToggle is false.
    /// </summary>
    internal static ConfigEntry<SpectateMode> StartMode { get; private set; }

    internal static ConfigEntry<bool> EnableModeToggle { get; private set; }

    /// <summary>
    /// Read only inside SpectateInputActions.CreateInputActions, which decides there whether the
    /// reset binding is created at all.
    /// </summary>
    internal static ConfigEntry<bool> EnableFreecamResetHotkey { get; private set; }

    internal static ConfigEntry<bool> ShowNextPlayerHint { get; private set; }

    internal static ConfigEntry<bool> ShowToggleModeHint { get; private set; }

    internal static ConfigEntry<bool> ShowBrightnessHint { get; private set; }

    internal static ConfigEntry<bool> ShowZoomHint { get; private set; }

    /// <summary>
    /// Used only when CullFactory is loaded. It covers freecam, while CameraClipsThroughWalls
    /// covers vanilla mode.
    /// </summary>
    internal static ConfigEntry<bool> DisableCullFactoryCulling { get; private set; }

    /// <summary>
    /// Clamped into the min/max range when applied, so a default of 20 with a maximum of 15 starts
    /// at 15.
    /// </summary>
    internal static ConfigEntry<float> DefaultZoomDistance { get; private set; }

    internal static ConfigEntry<float> MinZoomDistance { get; private set; }

    internal static ConfigEntry<float> MaxZoomDistance { get; private set; }

    /// <summary>
    /// Distance change per 120 units of wheel scroll. For example, 0.4 moves the camera 0.4 closer
    /// per notch, and 0 turns wheel zoom off.
    /// </summary>
    internal static ConfigEntry<float> ZoomSpeed { get; private set; }

    /// <summary>
    /// Also makes the vanilla camera skip its wall raycast and always sit at the full zoom
    /// distance.
    /// </summary>
    internal static ConfigEntry<bool> CameraClipsThroughWalls { get; private set; }

    /// <summary>
    /// Gates only Log.Debug; the other log levels always print.
    /// </summary>
    internal static ConfigEntry<bool> DebugLogging { get; private set; }

    /// <summary>
    /// Plugin.Awake calls this before anything reads an entry.
    /// </summary>
    internal static void Bind(ConfigFile config)
    {
        StartMode = config.Bind(
            "General",
            "Start spectate mode",
            SpectateMode.Vanilla,
            "Choose which spectate mode you start with after you die");

        EnableModeToggle = config.Bind(
            "General",
            "Enable mode toggle",
            true,
            "Allow switching spectate mode while dead");

        EnableFreecamResetHotkey = config.Bind(
            "General",
            "Enable freecam reset hotkey",
            false,
            "Allow resetting freecam to the currently spectated player while using freecam mode");

        ShowNextPlayerHint = config.Bind(
            "General",
            "Show next player hint",
            true,
            "Show the Next Player line on the death screen");

        ShowToggleModeHint = config.Bind(
            "General",
            "Show toggle mode hint",
            true,
            "Show the Toggle Mode line on the death screen");

        ShowBrightnessHint = config.Bind(
            "General",
            "Show brightness hint",
            true,
            "Show the Brightness line on the death screen");

        ShowZoomHint = config.Bind(
            "General",
            "Show zoom hint",
            true,
            "Show the Zoom line on the death screen");

        DisableCullFactoryCulling = config.Bind(
            "Compatibility",
            "Disable CullFactory culling in freecam",
            false,
            "Show all interior rooms while dead and using freecam mode when CullFactory is installed");

        DefaultZoomDistance = config.Bind(
            "Zoom",
            "Default zoom distance",
            1.4f,
            new ConfigDescription(
                "Starting zoom distance when spectating resets",
                new AcceptableValueRange<float>(0.1f, 50f)));

        MinZoomDistance = config.Bind(
            "Zoom",
            "Minimum zoom distance",
            1.0f,
            new ConfigDescription(
                "Closest the spectate camera can zoom in",
                new AcceptableValueRange<float>(0.1f, 50f)));

        MaxZoomDistance = config.Bind(
            "Zoom",
            "Maximum zoom distance",
            15.0f,
            new ConfigDescription(
                "Furthest the spectate camera can zoom out",
                new AcceptableValueRange<float>(0.1f, 50f)));

        ZoomSpeed = config.Bind(
            "Zoom",
            "Zoom speed",
            0.4f,
            new ConfigDescription(
                "How fast the mouse wheel zooms the camera",
                new AcceptableValueRange<float>(0f, 5f)));

        CameraClipsThroughWalls = config.Bind(
            "Zoom",
            "Camera clips through walls",
            false,
            "Let the spectate camera pass through walls instead of stopping at them. Also disables CullFactory culling in vanilla spectate mode when CullFactory is installed");

        DebugLogging = config.Bind(
            "Internal",
            "Enable debug logs",
            false,
            "If true, enables debug logging");

        // Applies a new default at once, even mid-spectate, which replaces the zoom the player had
        // scrolled to.
        DefaultZoomDistance.SettingChanged += (_, _) => global::BasedSpectate.Patches.SpectateModePatches.ResetZoomDistance();
    }
}
