/*
 * Tests the spectate controls end to end. Each test builds a fresh GameHost, which clears earlier
 * patches, input devices and plug-in registrations and loads the plug-in with its own config text.
 * The test then drives frames through Die, Tap, Scroll and Revive, and reads the plug-in's static
 * mode, zoom and brightness along with the HUD's end-early text.
 */
using BasedSpectate.Behaviours;
using BasedSpectate.Utils;
using UnityEngine;
using UnityEngine.InputSystem;

namespace BasedSpectate.Tests;

public class InputTests
{
    /// <summary>
    /// The game's own end-early line; any shown hints are put above it, one per line.
    /// </summary>
    private const string GameText = "Hold [Q] : Vote to leave early";

    [Fact]
    public void ModeToggle_F1CyclesVanillaFreecamFirstPersonWhileDead()
    {
        var game = new GameHost();
        // Tapped while alive, the mode stays Vanilla, so the toggle acts only once the local
        // player is dead.
        game.Tap("f1");
        Assert.Equal(SpectateMode.Vanilla, Plugin.CurrentMode);
        game.Die();

        // The first entry is the mode right after death, so the list records the whole cycle back
        // to Vanilla.
        var modes = new List<SpectateMode> { Plugin.CurrentMode };
        for (var i = 0; i < 3; i++)
        {
            game.Tap("f1");
            modes.Add(Plugin.CurrentMode);
        }

        Assert.Equal([SpectateMode.Vanilla, SpectateMode.Freecam, SpectateMode.FirstPerson, SpectateMode.Vanilla], modes);
    }

    [Fact]
    public void ModeToggle_IgnoredWhileTypingInTheTerminalOrInTheQuickMenu()
    {
        var game = new GameHost();
        game.Die();

        foreach (var block in new Action<bool>[]
                 {
                     on => game.Local.isTypingChat = on, on => game.Local.inTerminalMenu = on,
                     on => game.Local.quickMenuManager.isMenuOpen = on
                 })
        {
            // Each flag is set only around its own tap, so chat typing, the terminal and the quick
            // menu must each block the toggle alone.
            block(true);
            game.Tap("f1");
            block(false);
            Assert.Equal(SpectateMode.Vanilla, Plugin.CurrentMode);
        }
    }

    [Fact]
    public void ModeToggle_OffPinsTheStartMode()
    {
        var game = new GameHost("[General]\nStart spectate mode = Freecam\nEnable mode toggle = false\n");
        game.Die();

        game.Tap("f1");
        Assert.Equal(SpectateMode.Freecam, Plugin.CurrentMode);
        // When the mode is forced from code, it is back to Freecam one frame later, so with the
        // toggle off the start mode is reapplied while dead.
        Plugin.CurrentMode = SpectateMode.Vanilla;
        game.Frames(1);
        Assert.Equal(SpectateMode.Freecam, Plugin.CurrentMode);
        Assert.DoesNotContain("Toggle Mode", game.HintText);
    }

    [Fact]
    public void EachDeath_StartsAtTheStartModeWithTheDefaultZoomAndNoLight()
    {
        var game = new GameHost();
        game.Die();
        // Zoom, light and mode are all changed, so the next death must reset each of them to 1.4,
        // 0 and Vanilla.
        game.Scroll(-3);
        game.Scroll(2, shift: true);
        game.Tap("f1");
        game.Revive();

        game.Die();

        Assert.Equal(SpectateMode.Vanilla, Plugin.CurrentMode);
        Assert.Equal(1.4f, SpectateModePatches.CurrentZoomDistance);
        Assert.Equal(0f, FreecamMode.CurrentBrightness);
    }

    [Fact]
    public void Brightness_ShiftWheelMoves200ANotchWithin0To800AndDrivesTheFourLights()
    {
        var game = new GameHost();
        game.Die();
        var lights = UnityEngine.Object.FindObjectsOfType<Light>().Where(l => l.gameObject.name.Contains("Freecam Light")).ToArray();

        game.Scroll(1, shift: true);
        // Each Shift notch adds 200 and leaves zoom at 1.4; each light's intensity is brightness /
        // 100, here 2.
        Assert.Equal(200f, FreecamMode.CurrentBrightness);
        Assert.Equal(1.4f, SpectateModePatches.CurrentZoomDistance);
        Assert.Equal(4, lights.Length);
        Assert.All(lights, l => Assert.True(l.enabled && l.intensity == 2f));

        game.Tap("f1");
        // From 200, nine more notches would reach 2000 but stop at 800, which gives intensity 8.
        // Nine notches down stop at 0, and 0 turns the lights off.
        game.Scroll(9, shift: true);
        Assert.Equal(800f, FreecamMode.CurrentBrightness);
        Assert.All(lights, l => Assert.Equal(8f, l.intensity));

        game.Scroll(-9, shift: true);
        Assert.Equal(0f, FreecamMode.CurrentBrightness);
        Assert.All(lights, l => Assert.False(l.enabled));

        game.Scroll(1, shift: true);
        // Reviving with brightness at 200 must still turn the lights off.
        game.Revive();
        Assert.All(lights, l => Assert.False(l.enabled));
    }

    [Fact]
    public void Hints_ListTheBoundKeysAboveTheGameTextAndMoveTheMeterAndVotesDown()
    {
        var game = new GameHost();
        var meter = game.Hud.holdButtonToEndGameEarlyMeter.rectTransform;
        var votes = game.Hud.holdButtonToEndGameEarlyVotesText.rectTransform;
        game.Die();
        // One notch down moves zoom from 1.4 to 1.8, and the hint shows it as current / maximum.
        game.Scroll(-1);
        game.Scroll(1, shift: true);

        Assert.Equal($"[LMB] Next Player\n[F1] Toggle Mode\n[Scroll] Zoom: [1.8 / 15.0]\n[Shift + Scroll] Light: [200 / 800]\n{GameText}",
            game.HintText);
        // With four hint lines, the meter and the vote text drop 36 below their base positions of
        // -40 and -60. Reviving restores both and empties the text.
        Assert.Equal(-40f - 36f, meter.anchoredPosition.y);
        Assert.Equal(-60f - 36f, votes.anchoredPosition.y);

        game.Revive();
        Assert.Equal("", game.HintText);
        Assert.Equal(-40f, meter.anchoredPosition.y);
        Assert.Equal(-60f, votes.anchoredPosition.y);
    }

    [Fact]
    public void Hints_InFreecamShowTheResetLineAndTheKeysAsRebound()
    {
        var game = new GameHost("[General]\nEnable freecam reset hotkey = true\n");
        game.Die();
        game.Tap("f1");
        var actions = SpectateInputActions.Instance;

        // Binding 0 is overridden. An empty path shows as Unbound, and left Ctrl shows as L.Ctrl.
        // The freecam hint drops the zoom line and adds a reset line that names the spectated
        // player.
        actions.ToggleModeAction.ApplyBindingOverride(0, "<Keyboard>/leftCtrl");
        actions.NextPlayerAction.ApplyBindingOverride(0, "");
        game.Frames(1);

        Assert.Equal($"[Unbound] Next Player\n[L.Ctrl] Toggle Mode\n[RMB] Reset freecam to Player 1\n[Shift + Scroll] Light: [0 / 800]\n{GameText}",
            game.HintText);
    }

    [Fact]
    public void Hints_NoneShownLeaveTheGameTextAndTheMeterInPlace()
    {
        var game = new GameHost("[General]\nShow next player hint = false\nShow toggle mode hint = false\n" +
                                "Show brightness hint = false\nShow zoom hint = false\n");
        game.Die();

        Assert.Equal(GameText, game.HintText);
        Assert.Equal(-40f, game.Hud.holdButtonToEndGameEarlyMeter.rectTransform.anchoredPosition.y);
    }

    [Fact]
    public void GetBindingText_ShortensKnownNamesPassesOthersAndSkipsOtherGroups()
    {
        Assert.Equal("MMB", SpectateInputActions.GetBindingText(new InputAction("a", InputActionType.Button, "<Mouse>/middleButton", "KeyboardAndMouse")));
        Assert.Equal("F1", SpectateInputActions.GetBindingText(new InputAction("b", InputActionType.Button, "<Keyboard>/f1", "KeyboardAndMouse")));
        // A binding outside the KeyboardAndMouse group counts as unbound.
        Assert.Equal("Unbound", SpectateInputActions.GetBindingText(new InputAction("c", InputActionType.Button, "<Gamepad>/buttonSouth", "Gamepad")));
    }
}
