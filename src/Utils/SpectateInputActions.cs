/*
 * Declares the mod's rebindable spectate hotkeys through LethalCompanyInputUtils.
 * CreateInputActions registers each binding under a string id, and OnAssetLoaded later fetches the
 * built actions by the same ids into properties, so the two lists must stay in step. The freecam
 * reset action exists only when its config option is on; otherwise its property is null and
 * callers must check for that. GetBindingText turns an action's current keyboard-or-mouse binding
 * into a short label for on-screen hints. ScrollWheelModifierIsPressed reads Shift directly from
 * the keyboard.
 */
using System;
using LethalCompanyInputUtils.Api;
using LethalCompanyInputUtils.BindingPathEnums;
using UnityEngine.InputSystem;

namespace BasedSpectate.Utils;

internal class SpectateInputActions : LcInputActions
{
    /// <summary>
    /// GetBindingText accepts only bindings whose groups string equals this exactly. Bindings in
    /// any other group, or in several groups joined in one string, are skipped.
    /// </summary>
    private const string KeyboardAndMouseGroup = "KeyboardAndMouse";

    internal InputAction MoveForwardAction { get; private set; } = null!;
    internal InputAction MoveBackwardAction { get; private set; } = null!;
    internal InputAction MoveLeftAction { get; private set; } = null!;
    internal InputAction MoveRightAction { get; private set; } = null!;
    internal InputAction MoveUpAction { get; private set; } = null!;
    internal InputAction MoveDownAction { get; private set; } = null!;
    internal InputAction SprintAction { get; private set; } = null!;
    internal InputAction NextPlayerAction { get; private set; } = null!;
    internal InputAction ToggleModeAction { get; private set; } = null!;
    internal InputAction ResetFreecamAction { get; private set; } = null!;

    /// <summary>
    /// Assigned once in Plugin.Awake and null before that.
    /// </summary>
    internal static SpectateInputActions Instance { get; set; } = null!;

    /// <summary>
    /// True only when the reset binding was created at load, guarding ResetFreecamAction, which has
    /// no action otherwise.
    /// </summary>
    internal static bool HasFreecamResetAction { get; private set; }

    /// <summary>
    /// Each id given here is the key OnAssetLoaded uses to look up the built action.
    /// </summary>
    public override void CreateInputActions(in InputActionMapBuilder builder)
    {
        builder.NewActionBinding()
            .WithActionId("freecamMoveForward")
            .WithActionType(InputActionType.Button)
            .WithKbmPath("<Keyboard>/w")
            .WithBindingName("Freecam Move Forward")
            .Finish();

        builder.NewActionBinding()
            .WithActionId("freecamMoveBackward")
            .WithActionType(InputActionType.Button)
            .WithKbmPath("<Keyboard>/s")
            .WithBindingName("Freecam Move Backward")
            .Finish();

        builder.NewActionBinding()
            .WithActionId("freecamMoveLeft")
            .WithActionType(InputActionType.Button)
            .WithKbmPath("<Keyboard>/a")
            .WithBindingName("Freecam Move Left")
            .Finish();

        builder.NewActionBinding()
            .WithActionId("freecamMoveRight")
            .WithActionType(InputActionType.Button)
            .WithKbmPath("<Keyboard>/d")
            .WithBindingName("Freecam Move Right")
            .Finish();

        builder.NewActionBinding()
            .WithActionId("freecamMoveUp")
            .WithActionType(InputActionType.Button)
            .WithKbmPath("<Keyboard>/space")
            .WithBindingName("Freecam Move Up")
            .Finish();

        builder.NewActionBinding()
            .WithActionId("freecamMoveDown")
            .WithActionType(InputActionType.Button)
            .WithKbmPath("<Keyboard>/leftCtrl")
            .WithBindingName("Freecam Move Down")
            .Finish();

        builder.NewActionBinding()
            .WithActionId("freecamSprint")
            .WithActionType(InputActionType.Button)
            .WithKbmPath("<Keyboard>/leftShift")
            .WithBindingName("Freecam Sprint")
            .Finish();

        // Next Player defaults to the left mouse button, a mouse control rather than a key path.
        builder.NewActionBinding()
            .WithActionId("freecamNextPlayer")
            .WithActionType(InputActionType.Button)
            .WithMouseControl(MouseControl.LeftButton)
            .WithBindingName("Freecam Next Player")
            .Finish();

        builder.NewActionBinding()
            .WithActionId("toggleSpectateMode")
            .WithActionType(InputActionType.Button)
            .WithKeyboardControl(KeyboardControl.F1)
            .WithBindingName("Toggle Spectate Mode")
            .Finish();

        // The config value is read when the bindings are built. OnAssetLoaded must see the same
        // value, because indexing the asset with an id that was never created throws.
        HasFreecamResetAction = Config.EnableFreecamResetHotkey.Value;
        if (Config.EnableFreecamResetHotkey.Value)
        {
            builder.NewActionBinding()
                .WithActionId("resetFreecamToPlayer")
                .WithActionType(InputActionType.Button)
                .WithMouseControl(MouseControl.RightButton)
                .WithBindingName("Reset Freecam to Player")
                .Finish();
        }
    }

    public override void OnAssetLoaded()
    {
        MoveForwardAction = Asset["freecamMoveForward"];
        MoveBackwardAction = Asset["freecamMoveBackward"];
        MoveLeftAction = Asset["freecamMoveLeft"];
        MoveRightAction = Asset["freecamMoveRight"];
        MoveUpAction = Asset["freecamMoveUp"];
        MoveDownAction = Asset["freecamMoveDown"];
        SprintAction = Asset["freecamSprint"];
        NextPlayerAction = Asset["freecamNextPlayer"];
        ToggleModeAction = Asset["toggleSpectateMode"];
        // When the hotkey is disabled the property is left null, despite its non-null type, so
        // every use must check it first.
        ResetFreecamAction = Config.EnableFreecamResetHotkey.Value
            ? Asset["resetFreecamToPlayer"]
            : null!;
    }

    /// <summary>
    /// Walks the action's bindings in order and returns the first usable keyboard-or-mouse one as a
    /// short label, or "Unbound" if none qualifies. effectivePath includes user overrides, so a
    /// rebound key shows its new name. For example, "&lt;Mouse&gt;/leftButton" with the device
    /// omitted reads "Left Button", which maps to "LMB".
    /// </summary>
    internal static string GetBindingText(InputAction action)
    {
        foreach (var binding in action.bindings)
        {
            // A composite parent and its parts do not name one single key, so they are skipped.
            if (binding.isComposite || binding.isPartOfComposite)
                continue;

            if (!string.Equals(binding.groups, KeyboardAndMouseGroup, StringComparison.Ordinal))
                continue;

            if (string.IsNullOrWhiteSpace(binding.effectivePath))
                continue;

            var keyName = InputControlPath.ToHumanReadableString(
                binding.effectivePath,
                InputControlPath.HumanReadableStringOptions.OmitDevice);

            if (string.IsNullOrWhiteSpace(keyName))
                continue;

            // Both "Left Ctrl" and "Left Control" shorten to the same label; any name not listed
            // passes through unchanged.
            return keyName switch
            {
                "Left Button" => "LMB",
                "Right Button" => "RMB",
                "Middle Button" => "MMB",
                "Left Shift" => "L.Shift",
                "Left Ctrl" => "L.Ctrl",
                "Left Control" => "L.Ctrl",
                _ => keyName
            };
        }

        return "Unbound";
    }

    /// <summary>
    /// This bypasses the input actions, so the modifier is always Shift and can't be rebound. It
    /// returns false when there is no keyboard.
    /// </summary>
    internal static bool ScrollWheelModifierIsPressed()
    {
        var keyboard = Keyboard.current;

        return keyboard is not null && (
            keyboard.leftShiftKey.isPressed ||
            keyboard.rightShiftKey.isPressed
        );
    }
}
