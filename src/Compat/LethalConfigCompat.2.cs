/*
 * Registers each plugin config entry with the LethalConfig in-game menu, using a dropdown for the
 * start mode, checkboxes for the flags and sliders for zoom values. SkipAutoGen is called first so
 * the menu shows only these hand-built items. NoInlining keeps the LethalConfig type references in
 * this method's own compiled body, so callers that never invoke it do not touch those types. Only
 * the freecam reset hotkey is marked as needing a restart, since its input action availability is
 * decided elsewhere. The zoom distance sliders share a 0.1 to 50 range, and zoom speed runs from 0
 * to 5.
 */
using System.Runtime.CompilerServices;
using BepInEx.Configuration;
using LethalConfig;
using LethalConfig.ConfigItems;
using LethalConfig.ConfigItems.Options;

namespace BasedSpectate.Compat;

internal static class LethalConfigCompat
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static void Register()
    {
        LethalConfigManager.SkipAutoGen();

        ConfigEntry<SpectateMode> startMode = Config.StartMode;
        LethalConfigManager.AddConfigItem(new EnumDropDownConfigItem<SpectateMode>(startMode, new EnumDropDownOptions { RequiresRestart = false }));

        ConfigEntry<bool> enableModeToggle = Config.EnableModeToggle;
        LethalConfigManager.AddConfigItem(new BoolCheckBoxConfigItem(enableModeToggle, new BoolCheckBoxOptions { RequiresRestart = false }));

        ConfigEntry<bool> enableFreecamResetHotkey = Config.EnableFreecamResetHotkey;
        LethalConfigManager.AddConfigItem(new BoolCheckBoxConfigItem(enableFreecamResetHotkey, new BoolCheckBoxOptions { RequiresRestart = true }));

        ConfigEntry<bool> showNextPlayerHint = Config.ShowNextPlayerHint;
        LethalConfigManager.AddConfigItem(new BoolCheckBoxConfigItem(showNextPlayerHint, new BoolCheckBoxOptions { RequiresRestart = false }));

        ConfigEntry<bool> showToggleModeHint = Config.ShowToggleModeHint;
        LethalConfigManager.AddConfigItem(new BoolCheckBoxConfigItem(showToggleModeHint, new BoolCheckBoxOptions { RequiresRestart = false }));

        ConfigEntry<bool> showBrightnessHint = Config.ShowBrightnessHint;
        LethalConfigManager.AddConfigItem(new BoolCheckBoxConfigItem(showBrightnessHint, new BoolCheckBoxOptions { RequiresRestart = false }));

        ConfigEntry<bool> showZoomHint = Config.ShowZoomHint;
        LethalConfigManager.AddConfigItem(new BoolCheckBoxConfigItem(showZoomHint, new BoolCheckBoxOptions { RequiresRestart = false }));

        ConfigEntry<bool> disableCullFactoryCulling = Config.DisableCullFactoryCulling;
        LethalConfigManager.AddConfigItem(new BoolCheckBoxConfigItem(disableCullFactoryCulling, new BoolCheckBoxOptions { RequiresRestart = false }));

        ConfigEntry<float> defaultZoomDistance = Config.DefaultZoomDistance;
        LethalConfigManager.AddConfigItem(new FloatSliderConfigItem(defaultZoomDistance, new FloatSliderOptions { Min = 0.1f, Max = 50f, RequiresRestart = false }));

        ConfigEntry<float> minZoomDistance = Config.MinZoomDistance;
        LethalConfigManager.AddConfigItem(new FloatSliderConfigItem(minZoomDistance, new FloatSliderOptions { Min = 0.1f, Max = 50f, RequiresRestart = false }));

        ConfigEntry<float> maxZoomDistance = Config.MaxZoomDistance;
        LethalConfigManager.AddConfigItem(new FloatSliderConfigItem(maxZoomDistance, new FloatSliderOptions { Min = 0.1f, Max = 50f, RequiresRestart = false }));

        ConfigEntry<float> zoomSpeed = Config.ZoomSpeed;
        LethalConfigManager.AddConfigItem(new FloatSliderConfigItem(zoomSpeed, new FloatSliderOptions { Min = 0f, Max = 5f, RequiresRestart = false }));

        ConfigEntry<bool> cameraClipsThroughWalls = Config.CameraClipsThroughWalls;
        LethalConfigManager.AddConfigItem(new BoolCheckBoxConfigItem(cameraClipsThroughWalls, new BoolCheckBoxOptions { RequiresRestart = false }));
    }
}
