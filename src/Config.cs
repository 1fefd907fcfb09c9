/*
 * Declares the mod's user settings as BepInEx config entries and binds them to the plugin's config
 * file in one pass. Plugin.Awake must call Bind before any other code reads these properties,
 * because each one is null until then. Settings fall into the General, Compatibility, Zoom and
 * Internal sections, and the zoom values carry ranges that BepInEx clamps to. Only the default
 * zoom distance pushes a change to the camera while the game runs.
 */
using BepInEx.Configuration;

namespace BasedSpectate;

internal static class Config
{
    /// <summary>
    /// Each property is null until Bind assigns it, so reading one earlier throws a
    /// NullReferenceException.
    /// </summary>
    internal static ConfigEntry<SpectateMode> StartMode { get; private set; } = null!;
    internal static ConfigEntry<bool> EnableModeToggle { get; private set; } = null!;
    internal static ConfigEntry<bool> EnableFreecamResetHotkey { get; private set; } = null!;
    internal static ConfigEntry<bool> ShowNextPlayerHint { get; private set; } = null!;
    internal static ConfigEntry<bool> ShowToggleModeHint { get; private set; } = null!;
    internal static ConfigEntry<bool> ShowBrightnessHint { get; private set; } = null!;
    internal static ConfigEntry<bool> ShowZoomHint { get; private set; } = null!;
    internal static ConfigEntry<bool> DisableCullFactoryCulling { get; private set; } = null!;
    internal static ConfigEntry<float> DefaultZoomDistance { get; private set; } = null!;
    internal static ConfigEntry<float> MinZoomDistance { get; private set; } = null!;
    internal static ConfigEntry<float> MaxZoomDistance { get; private set; } = null!;
    internal static ConfigEntry<float> ZoomSpeed { get; private set; } = null!;
    internal static ConfigEntry<bool> CameraClipsThroughWalls { get; private set; } = null!;
    internal static ConfigEntry<bool> DebugLogging { get; private set; } = null!;

    /// <summary>
    /// Bind returns the value already stored in the file under the same section and key, or the
    /// default given here if there is none.
    /// </summary>
    internal static void Bind(ConfigFile config)
    {
        // Plugin.Awake copies this into Plugin.CurrentMode once, at load.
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

        // CreateInputActions and OnAssetLoaded both read this to decide whether the reset action
        // exists at all, so it only takes effect when the input actions are built.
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

        var compatibilitySection = "Compatibility";

        DisableCullFactoryCulling = config.Bind(
            compatibilitySection,
            "Disable CullFactory culling in freecam",
            false,
            "Show all interior rooms while dead and using freecam mode when CullFactory is installed");

        var zoomSection = "Zoom";

        // All three zoom distances share the range 0.1 to 50, so a stored value of 80 is clamped
        // to 50. Nothing here keeps the minimum below the maximum.
        DefaultZoomDistance = config.Bind(
            zoomSection,
            "Default zoom distance",
            1.4f,
            new ConfigDescription(
                "Starting zoom distance when spectating resets",
                new AcceptableValueRange<float>(0.1f, 50f)));

        MinZoomDistance = config.Bind(
            zoomSection,
            "Minimum zoom distance",
            1f,
            new ConfigDescription(
                "Closest the spectate camera can zoom in",
                new AcceptableValueRange<float>(0.1f, 50f)));

        MaxZoomDistance = config.Bind(
            zoomSection,
            "Maximum zoom distance",
            15f,
            new ConfigDescription(
                "Furthest the spectate camera can zoom out",
                new AcceptableValueRange<float>(0.1f, 50f)));

        // The lower bound is 0, so a speed of 0 is accepted.
        ZoomSpeed = config.Bind(
            zoomSection,
            "Zoom speed",
            0.4f,
            new ConfigDescription(
                "How fast the mouse wheel zooms the camera",
                new AcceptableValueRange<float>(0f, 5f)));

        CameraClipsThroughWalls = config.Bind(
            zoomSection,
            "Camera clips through walls",
            false,
            "Let the spectate camera pass through walls instead of stopping at them. Also disables CullFactory culling in vanilla spectate mode when CullFactory is installed");

        // Log.Debug reads this on every call, so switching it on or off changes logging straight
        // away.
        DebugLogging = config.Bind(
            "Internal",
            "Enable debug logs",
            false,
            "If true, enables debug logging");

        // When the default distance changes, the zoom is reset right away rather than at the next
        // spectate reset.
        DefaultZoomDistance.SettingChanged += (_, _) =>
        {
            BasedSpectate.Patches.SpectateModePatches.ResetZoomDistance();
        };
    }
}
