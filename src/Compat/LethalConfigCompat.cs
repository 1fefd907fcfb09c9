/*
 * Adds each setting to LethalConfig's in-game menu as a dropdown, checkbox or slider, after
 * SkipAutoGen stops LethalConfig from generating its own entries for this plugin, which would list
 * them twice. Only the freecam reset hotkey is marked as needing a restart; every other change
 * applies while the game runs. The zoom sliders share a range of 0.1 to 50, and the zoom speed
 * slider runs from 0 to 5.
 */
using System.Runtime.CompilerServices;
using LethalConfig;
using LethalConfig.ConfigItems;
using LethalConfig.ConfigItems.Options;

namespace BasedSpectate.Compat;

internal static class LethalConfigCompat
{
    /// <summary>
    /// No inlining keeps the LethalConfig types inside this method's own body, so a caller never
    /// needs them resolved unless Register is actually called.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static void Register()
    {
        LethalConfigManager.SkipAutoGen();

        LethalConfigManager.AddConfigItem(new EnumDropDownConfigItem<SpectateMode>(Config.StartMode,
            new EnumDropDownOptions { RequiresRestart = false }));
        LethalConfigManager.AddConfigItem(new BoolCheckBoxConfigItem(Config.EnableModeToggle,
            new BoolCheckBoxOptions { RequiresRestart = false }));
        LethalConfigManager.AddConfigItem(new BoolCheckBoxConfigItem(Config.EnableFreecamResetHotkey,
            new BoolCheckBoxOptions { RequiresRestart = true }));
        LethalConfigManager.AddConfigItem(new BoolCheckBoxConfigItem(Config.ShowNextPlayerHint,
            new BoolCheckBoxOptions { RequiresRestart = false }));
        LethalConfigManager.AddConfigItem(new BoolCheckBoxConfigItem(Config.ShowToggleModeHint,
            new BoolCheckBoxOptions { RequiresRestart = false }));
        LethalConfigManager.AddConfigItem(new BoolCheckBoxConfigItem(Config.ShowBrightnessHint,
            new BoolCheckBoxOptions { RequiresRestart = false }));
        LethalConfigManager.AddConfigItem(new BoolCheckBoxConfigItem(Config.ShowZoomHint,
            new BoolCheckBoxOptions { RequiresRestart = false }));
        LethalConfigManager.AddConfigItem(new BoolCheckBoxConfigItem(Config.DisableCullFactoryCulling,
            new BoolCheckBoxOptions { RequiresRestart = false }));
        LethalConfigManager.AddConfigItem(new FloatSliderConfigItem(Config.DefaultZoomDistance,
            new FloatSliderOptions { Min = 0.1f, Max = 50f, RequiresRestart = false }));
        LethalConfigManager.AddConfigItem(new FloatSliderConfigItem(Config.MinZoomDistance,
            new FloatSliderOptions { Min = 0.1f, Max = 50f, RequiresRestart = false }));
        LethalConfigManager.AddConfigItem(new FloatSliderConfigItem(Config.MaxZoomDistance,
            new FloatSliderOptions { Min = 0.1f, Max = 50f, RequiresRestart = false }));
        // A speed of 0 makes the wheel step in SpectateModePatches multiply to nothing, so the
        // wheel no longer changes the zoom.
        LethalConfigManager.AddConfigItem(new FloatSliderConfigItem(Config.ZoomSpeed,
            new FloatSliderOptions { Min = 0f, Max = 5f, RequiresRestart = false }));
        LethalConfigManager.AddConfigItem(new BoolCheckBoxConfigItem(Config.CameraClipsThroughWalls,
            new BoolCheckBoxOptions { RequiresRestart = false }));
    }
}
