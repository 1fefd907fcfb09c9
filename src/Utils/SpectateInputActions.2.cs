/*
 * Defines the mod's rebindable input actions through LethalCompanyInputUtils and gives the patches
 * named access to them. CreateInputActions declares each action with its default keyboard or mouse
 * binding. The reset-to-player action is added only when its config option is on, and
 * HasFreecamResetAction records that so callers can check first. GetBindingText turns an action's
 * current keyboard-and-mouse binding into a short label for the death-screen hints.
 */
using LethalCompanyInputUtils.Api;
using LethalCompanyInputUtils.BindingPathEnums;
using UnityEngine.InputSystem;

namespace BasedSpectate.Utils;

internal class SpectateInputActions : LcInputActions
{
    private const string KeyboardAndMouseGroup = "KeyboardAndMouse";

    /// <summary>
    /// Set only inside CreateInputActions. The HUD code checks it before reading
    /// ResetFreecamAction.
    /// </summary>
    internal static bool HasFreecamResetAction { get; private set; }

    /// <summary>
    /// Created once in Plugin.Awake.
    /// </summary>
    internal static SpectateInputActions Instance { get; set; }

    /// <summary>
    /// Each accessor looks up its action by the id given in CreateInputActions, so the strings must
    /// match.
    /// </summary>
    internal InputAction MoveForwardAction => Asset["freecamMoveForward"];

    internal InputAction MoveBackwardAction => Asset["freecamMoveBackward"];

    internal InputAction MoveLeftAction => Asset["freecamMoveLeft"];

    internal InputAction MoveRightAction => Asset["freecamMoveRight"];

    internal InputAction MoveUpAction => Asset["freecamMoveUp"];

    internal InputAction MoveDownAction => Asset["freecamMoveDown"];

    internal InputAction SprintAction => Asset["freecamSprint"];

    internal InputAction NextPlayerAction => Asset["freecamNextPlayer"];

    internal InputAction ToggleModeAction => Asset["toggleSpectateMode"];

    internal InputAction ResetFreecamAction => Asset["resetFreecamToPlayer"];

    /// <summary>
    /// Brightness-scroll modifier. Either Shift key counts, it is read straight from the keyboard
    /// rather than through a rebindable action, and it is false when there is no keyboard.
    /// </summary>
    internal static bool ScrollWheelModifierIsPressed()
    {
        var keyboard = Keyboard.current;

        return keyboard != null
            && (keyboard.leftShiftKey.isPressed || keyboard.rightShiftKey.isPressed);
    }

    public override void CreateInputActions(in InputActionMapBuilder builder)
    {
        builder
            .NewActionBinding()
            .WithActionId("freecamMoveForward")
            .WithActionType(InputActionType.Button)
            .WithKbmPath("<Keyboard>/w")
            .WithBindingName("Freecam Move Forward")
            .Finish();

        builder
            .NewActionBinding()
            .WithActionId("freecamMoveBackward")
            .WithActionType(InputActionType.Button)
            .WithKbmPath("<Keyboard>/s")
            .WithBindingName("Freecam Move Backward")
            .Finish();

        builder
            .NewActionBinding()
            .WithActionId("freecamMoveLeft")
            .WithActionType(InputActionType.Button)
            .WithKbmPath("<Keyboard>/a")
            .WithBindingName("Freecam Move Left")
            .Finish();

        builder
            .NewActionBinding()
            .WithActionId("freecamMoveRight")
            .WithActionType(InputActionType.Button)
            .WithKbmPath("<Keyboard>/d")
            .WithBindingName("Freecam Move Right")
            .Finish();

        builder
            .NewActionBinding()
            .WithActionId("freecamMoveUp")
            .WithActionType(InputActionType.Button)
            .WithKbmPath("<Keyboard>/space")
            .WithBindingName("Freecam Move Up")
            .Finish();

        builder
            .NewActionBinding()
            .WithActionId("freecamMoveDown")
            .WithActionType(InputActionType.Button)
            .WithKbmPath("<Keyboard>/leftCtrl")
            .WithBindingName("Freecam Move Down")
            .Finish();

        builder
            .NewActionBinding()
            .WithActionId("freecamSprint")
            .WithActionType(InputActionType.Button)
            .WithKbmPath("<Keyboard>/leftShift")
            .WithBindingName("Freecam Sprint")
            .Finish();

        builder
            .NewActionBinding()
            .WithActionId("freecamNextPlayer")
            .WithActionType(InputActionType.Button)
            .WithMouseControl(MouseControl.RightButton)
            .WithBindingName("Freecam Next Player")
            .Finish();

        builder
            .NewActionBinding()
            .WithActionId("toggleSpectateMode")
            .WithActionType(InputActionType.Button)
            .WithKeyboardControl(KeyboardControl.T)
            .WithBindingName("Toggle Spectate Mode")
            .Finish();

        // The config value is read at build time, so the binding exists only if the option was on
        // then.
        if (Config.EnableFreecamResetHotkey.Value)
        {
            HasFreecamResetAction = true;

            builder
                .NewActionBinding()
                .WithActionId("resetFreecamToPlayer")
                .WithActionType(InputActionType.Button)
                .WithMouseControl(MouseControl.MiddleButton)
                .WithBindingName("Reset Freecam to Player")
                .Finish();
        }
    }

    /// <summary>
    /// Returns the first non-composite binding whose group is exactly KeyboardAndMouse and whose
    /// effective path, which includes user overrides, is usable.
    /// </summary>
    internal static string GetBindingText(InputAction action)
    {
        foreach (var binding in action.bindings)
        {
            // A binding listed under several groups fails the exact, ordinal group match and is
            // skipped, as are gamepad bindings.
            if (
                binding.isComposite
                || binding.isPartOfComposite
                || !string.Equals(binding.groups, KeyboardAndMouseGroup, System.StringComparison.Ordinal)
                || string.IsNullOrWhiteSpace(binding.effectivePath)
            )
            {
                continue;
            }

            // The device name is dropped, so a mouse right-button path reads Right Button and is
            // shortened to RMB below.
            var humanReadablePath = InputControlPath.ToHumanReadableString(
                binding.effectivePath,
                InputControlPath.HumanReadableStringOptions.OmitDevice
            );

            if (string.IsNullOrWhiteSpace(humanReadablePath))
            {
                continue;
            }

            return humanReadablePath switch
            {
                "Left Button" => "LMB",
                "Right Button" => "RMB",
                "Middle Button" => "MMB",
                "Left Shift" => "L.Shift",
                "Left Ctrl" or "Left Control" => "L.Ctrl",
                _ => humanReadablePath,
            };
        }

        // Shown when no keyboard-and-mouse binding qualifies.
        return "Unbound";
    }
}
