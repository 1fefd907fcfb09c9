/*
 * Checks how the plug-in loads its settings: what it writes to the config file, what it logs, how
 * values in the file are clamped, how a new default zoom applies at once, and how it registers
 * with LethalConfig only when that GUID is loaded.
 */
using BepInEx.Configuration;
using LethalConfig;
using LethalConfig.ConfigItems;
using LethalConfig.ConfigItems.Options;

namespace BasedSpectate.Tests;

public class LoadTests
{
    [Fact]
    public void Load_WritesTheFourteenSettingsInFourSectionsAndLogsLoaded()
    {
        var game = new GameHost();

        var lines = File.ReadAllLines(game.ConfigPath);
        Assert.Equal(["[General]", "[Compatibility]", "[Zoom]", "[Internal]"], lines.Where(l => l.StartsWith('[')));
        // Setting lines are the lines that are not comments and that hold " = ".
        Assert.Equal(14, lines.Count(l => !l.StartsWith('#') && l.Contains(" = ")));
        Assert.Contains("[Info: BasedSpectateMode] BasedSpectateMode loaded.", game.Output.ToString());
        Assert.DoesNotContain("[Debug", game.Output.ToString());
        // LethalConfig's GUID was not loaded, so nothing is registered with it.
        Assert.Empty(LethalConfigManager.Items);
    }

    [Fact]
    public void Load_WritesDebugLinesOnlyWithDebugLogsOn()
    {
        var game = new GameHost("[Internal]\nEnable debug logs = true\n");

        Assert.Contains("[Debug: BasedSpectateMode] Running BasedSpectateMode patches...", game.Output.ToString());
    }

    [Fact]
    public void Settings_ValuesInTheFileAreUsedAtTheNextLoadClampedToTheirRanges()
    {
        var game = new GameHost("[General]\nShow next player hint = false\n" +
                                "[Zoom]\nDefault zoom distance = 80\nMaximum zoom distance = 10\nZoom speed = 9\n");

        // The file's 80 is clamped to 50 and written back, and a speed of 9 becomes 5. The zoom
        // starts at the maximum of 10, and one notch up at speed 5 brings it to 5.
        Assert.Equal(50f, Config.DefaultZoomDistance.Value);
        Assert.Equal(5f, Config.ZoomSpeed.Value);
        Assert.Contains("Default zoom distance = 50", File.ReadAllText(game.ConfigPath));
        game.Die();
        Assert.StartsWith("[F1] Toggle Mode\n[Scroll] Zoom: [10.0 / 10.0]\n", game.HintText);
        game.Scroll(1);
        Assert.Equal(5f, SpectateModePatches.CurrentZoomDistance);
    }

    [Fact]
    public void Settings_ChangingTheDefaultZoomResetsTheZoomAtOnce()
    {
        var game = new GameHost();
        game.Die();
        game.Scroll(-2);
        // Two notches down at the default speed give 1.4 + 2 × 0.4; the check uses three decimals
        // because of float rounding.
        Assert.Equal(2.2f, SpectateModePatches.CurrentZoomDistance, 3);

        Config.DefaultZoomDistance.Value = 5f;

        Assert.Equal(5f, SpectateModePatches.CurrentZoomDistance);
    }

    [Fact]
    public void LethalConfig_RegistersThirteenItemsInOrderAndSkipsAutoGeneration()
    {
        new GameHost(guids: [GameHost.LethalConfigGuid]);
        var items = LethalConfigManager.Items;

        Assert.Equal<ConfigEntryBase>(
            [Config.StartMode, Config.EnableModeToggle, Config.EnableFreecamResetHotkey, Config.ShowNextPlayerHint,
             Config.ShowToggleModeHint, Config.ShowBrightnessHint, Config.ShowZoomHint, Config.DisableCullFactoryCulling,
             Config.DefaultZoomDistance, Config.MinZoomDistance, Config.MaxZoomDistance, Config.ZoomSpeed,
             Config.CameraClipsThroughWalls],
            items.Select(i => i.Entry));
        Assert.IsType<EnumDropDownConfigItem<SpectateMode>>(items[0]);
        // Only the freecam reset hotkey needs a restart. The sliders are the three zoom distances,
        // each 0.1 to 50, and the zoom speed, 0 to 5.
        Assert.Equal([Config.EnableFreecamResetHotkey], items.Where(i => i.Options.RequiresRestart).Select(i => i.Entry));
        Assert.Equal([(0.1f, 50f), (0.1f, 50f), (0.1f, 50f), (0f, 5f)],
            items.OfType<FloatSliderConfigItem>().Select(i => (((FloatSliderOptions)i.Options).Min, ((FloatSliderOptions)i.Options).Max)));
        Assert.Contains(typeof(Plugin).Assembly, LethalConfigManager.AutoGenSkipped);

        ((ConfigEntry<float>)items[8].Entry).Value = 3f;

        // Item 8 is the default zoom distance, so setting it through LethalConfig's entry resets
        // the current zoom at once.
        Assert.Equal(3f, SpectateModePatches.CurrentZoomDistance);
    }
}
