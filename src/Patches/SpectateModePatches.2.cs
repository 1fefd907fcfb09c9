/*
 * Drives the two spectate modes for the local dead player. A LateUpdate prefix resets mode, zoom
 * and brightness on each death, reads the toggle key, and turns on or off the FreecamMode
 * component that StartOfRound.Awake attaches to the spectate camera. It also routes scroll input
 * to zoom or brightness. A replaced camera raycast places the vanilla camera at the stored zoom
 * distance, while the SwitchCamera, game-over and clock patches keep freecam consistent. The HUD
 * patch writes hint lines above the game's end-early text and moves the vote meter down to fit
 * them.
 */
using BasedSpectate.Behaviours;
using BasedSpectate.Utils;
using GameNetcodeStuff;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;

namespace BasedSpectate.Patches;

internal static class SpectateModePatches
{
    /// <summary>
    /// Captured in HUDManager.Awake. The HUD patch offsets from these values each frame, so the
    /// shift never adds up.
    /// </summary>
    private static Vector2 _holdButtonToEndGameEarlyMeterPosition;

    private static Vector2 _holdButtonToEndGameEarlyVotesTextPosition;

    /// <summary>
    /// Raw zoom, changed only by ResetZoomDistance and a clamped scroll update. It is read through
    /// CurrentZoomDistance so later min/max edits still apply.
    /// </summary>
    private static float _zoomDistance;

    /// <summary>
    /// Marks that the per-death reset has already run for the current death.
    /// </summary>
    private static bool _wasSpectating;

    /// <summary>
    /// Example: a stored 12 with the maximum lowered to 10 reads as 10, while the stored value
    /// stays 12.
    /// </summary>
    internal static float CurrentZoomDistance =>
        Mathf.Clamp(_zoomDistance, Config.MinZoomDistance.Value, Config.MaxZoomDistance.Value);

    internal static void ResetZoomDistance()
    {
        _zoomDistance = Mathf.Clamp(Config.DefaultZoomDistance.Value, Config.MinZoomDistance.Value, Config.MaxZoomDistance.Value);
        Log.Debug($"Reset spectate zoom distance to {_zoomDistance}.");
    }

    [HarmonyPatch(typeof(StartOfRound), nameof(StartOfRound.Awake))]
    [HarmonyPostfix]
    private static void StartOfRoundAwakePostfix(StartOfRound __instance)
    {
        // Attached once per StartOfRound so the other patches can fetch it with GetComponent.
        __instance.spectateCamera.gameObject.AddComponent<FreecamMode>();
    }

    [HarmonyPatch(typeof(StartOfRound), nameof(StartOfRound.SwitchCamera))]
    [HarmonyPostfix]
    private static void SwitchCameraPostfix(StartOfRound __instance, Camera newCamera)
    {
        var freecamMode = __instance.spectateCamera.GetComponent<FreecamMode>();

        // Switching to the spectate camera while dead in freecam enables freecam as a fresh
        // camera. Every other switch disables it if it is running.
        if (newCamera == __instance.spectateCamera
            && __instance.localPlayerController.isPlayerDead
            && Plugin.CurrentMode == SpectateMode.Freecam)
        {
            freecamMode.Enable(__instance.localPlayerController, sameCamera: false);

            return;
        }

        if (freecamMode.enabled)
            freecamMode.Disable();
    }

    [HarmonyPatch(typeof(StartOfRound), nameof(StartOfRound.SetSpectateCameraToGameOverMode))]
    [HarmonyPrefix]
    private static bool SetSpectateCameraToGameOverModePrefix()
    {
        // Returning false skips the game's game-over camera change while in freecam.
        return Plugin.CurrentMode != SpectateMode.Freecam;
    }

    [HarmonyPatch(typeof(HUDManager), nameof(HUDManager.SetClockVisible))]
    [HarmonyPrefix]
    private static void SetClockVisiblePrefix(ref bool visible)
    {
        // The null checks let this run before a local player exists. While dead in freecam the
        // clock is hidden whatever the caller asked.
        if (GameNetworkManager.Instance != null
            && GameNetworkManager.Instance.localPlayerController != null
            && GameNetworkManager.Instance.localPlayerController.isPlayerDead
            && Plugin.CurrentMode == SpectateMode.Freecam)
        {
            visible = false;
        }
    }

    [HarmonyPatch(typeof(PlayerControllerB), nameof(PlayerControllerB.LateUpdate))]
    [HarmonyPriority(Priority.First)]
    [HarmonyPrefix]
    private static void PlayerControllerBLateUpdatePrefix(PlayerControllerB __instance)
    {
        // Same local-player filter as the CullFactory postfix.
        if ((!__instance.IsOwner || __instance is { IsServer: true, isHostPlayerObject: false })
            && !__instance.isTestingPlayer)
        {
            return;
        }

        var freecamMode = __instance.playersManager.spectateCamera.GetComponent<FreecamMode>();

        // While alive, clear the death marker and reset the mode, so the next death starts fresh.
        if (!__instance.isPlayerDead)
        {
            _wasSpectating = false;
            Plugin.CurrentMode = Config.StartMode.Value;
            freecamMode.DisableBrightnessLights();
            return;
        }

        // First dead frame: start mode, default zoom and zero brightness.
        if (!_wasSpectating)
        {
            Plugin.CurrentMode = Config.StartMode.Value;
            ResetZoomDistance();
            FreecamMode.CurrentBrightness = 0;
            _wasSpectating = true;
        }

        // Chat, the terminal and open menus block the toggle key and scroll input.
        var blockInput = __instance.isTypingChat || __instance.inTerminalMenu || __instance.quickMenuManager.isMenuOpen;

        if (!Config.EnableModeToggle.Value)
        {
            Plugin.CurrentMode = Config.StartMode.Value;
        }
        else if (!blockInput && SpectateInputActions.Instance.ToggleModeAction.WasPressedThisFrame())
        {
            Plugin.CurrentMode = Plugin.CurrentMode == SpectateMode.Vanilla ? SpectateMode.Freecam : SpectateMode.Vanilla;
            Log.Debug($"Switched spectate mode to {Plugin.CurrentMode}.");
        }

        // Freecam takes over camera placement through overrideSpectateCamera and returns before
        // the vanilla zoom handling. Enable is called on every dead freecam frame.
        if (Plugin.CurrentMode == SpectateMode.Freecam)
        {
            __instance.playersManager.overrideSpectateCamera = true;
            freecamMode.Enable(__instance, sameCamera: true);
            return;
        }
        else if (freecamMode.enabled)
        {
            freecamMode.Disable();
        }

        // Refreshed before the early returns below, and again after any brightness change from the
        // scroll.
        freecamMode.UpdateBrightnessLights();

        // No scroll handling when another system overrides the camera, input is blocked, or the
        // player is in a special interaction.
        if (__instance.playersManager.overrideSpectateCamera || blockInput || __instance.inSpecialInteractAnimation)
            return;

        var mouse = Mouse.current;

        if (mouse == null)
            return;

        var scrollValue = mouse.scroll.ReadValue().y;

        if (!Mathf.Approximately(scrollValue, 0f))
        {
            if (SpectateInputActions.ScrollWheelModifierIsPressed())
            {
                FreecamMode.AdjustBrightness(scrollValue);
            }
            else
            {
                // Scrolling up zooms in. Example: +120 at speed 0.4 adds -0.4, taking 1.4 to 1.0,
                // then clamps to the min/max range.
                _zoomDistance = Mathf.Clamp(
                    _zoomDistance + (scrollValue / -120f) * Config.ZoomSpeed.Value,
                    Config.MinZoomDistance.Value,
                    Config.MaxZoomDistance.Value);
            }
        }

        freecamMode.UpdateBrightnessLights();
    }

    [HarmonyPatch(typeof(PlayerControllerB), nameof(PlayerControllerB.RaycastSpectateCameraAroundPivot))]
    [HarmonyPrefix]
    private static bool RaycastSpectateCameraAroundPivotPrefix(PlayerControllerB __instance)
    {
        if ((!__instance.IsOwner || __instance is { IsServer: true, isHostPlayerObject: false })
            && !__instance.isTestingPlayer)
        {
            return true;
        }

        // Hands back to the game's own method when alive, in freecam, or when the camera is
        // overridden.
        if (!__instance.isPlayerDead || Plugin.CurrentMode != SpectateMode.Vanilla || __instance.playersManager.overrideSpectateCamera)
            return true;

        // The camera sits on this ray, pointing backwards from the pivot.
        var ray = new Ray(__instance.spectateCameraPivot.position, -__instance.spectateCameraPivot.forward);
        var camTransform = __instance.playersManager.spectateCamera.transform;
        var currentZoomDistance = CurrentZoomDistance;

        // With no hit, or with clipping on, the camera goes 0.1 short of the zoom distance. On a
        // hit it stops 0.25 before the wall. Example: zoom 5 with a wall at 3 puts the camera 2.75
        // from the pivot.
        camTransform.position = Config.CameraClipsThroughWalls.Value
            || !Physics.Raycast(ray, out var hit, currentZoomDistance, __instance.walkableSurfacesNoPlayersMask, QueryTriggerInteraction.Ignore)
                ? ray.GetPoint(currentZoomDistance - 0.1f)
                : ray.GetPoint(hit.distance - 0.25f);

        camTransform.LookAt(__instance.spectateCameraPivot);

        // Returning false skips the game's own camera placement.
        return false;
    }

    [HarmonyPatch(typeof(HUDManager), nameof(HUDManager.Awake))]
    [HarmonyPostfix]
    private static void HUDManagerAwakePostfix(HUDManager __instance)
    {
        _holdButtonToEndGameEarlyMeterPosition = __instance.holdButtonToEndGameEarlyMeter.rectTransform.anchoredPosition;
        _holdButtonToEndGameEarlyVotesTextPosition = __instance.holdButtonToEndGameEarlyVotesText.rectTransform.anchoredPosition;
    }

    [HarmonyPatch(typeof(HUDManager), nameof(HUDManager.Update))]
    [HarmonyPostfix]
    private static void HUDManagerUpdatePostfix(HUDManager __instance)
    {
        if (GameNetworkManager.Instance == null || GameNetworkManager.Instance.localPlayerController == null)
            return;

        var localPlayer = GameNetworkManager.Instance.localPlayerController;

        // While alive, only the positions are restored and the text is left untouched.
        if (!localPlayer.isPlayerDead)
        {
            __instance.holdButtonToEndGameEarlyMeter.rectTransform.anchoredPosition = _holdButtonToEndGameEarlyMeterPosition;
            __instance.holdButtonToEndGameEarlyVotesText.rectTransform.anchoredPosition = _holdButtonToEndGameEarlyVotesTextPosition;

            return;
        }

        // The game's current text is read first so the hints can be placed above it.
        var holdButtonText = __instance.holdButtonToEndGameEarlyText.text;
        var spectateText = string.Empty;

        // Each shown line adds to the vertical offset of the meter and vote text.
        var shownHints = 0;

        var inputActions = SpectateInputActions.Instance;

        if (Config.ShowNextPlayerHint.Value)
        {
            spectateText = $"[{SpectateInputActions.GetBindingText(inputActions.NextPlayerAction)}] Next Player";
            shownHints++;
        }

        if (Config.EnableModeToggle.Value && Config.ShowToggleModeHint.Value)
        {
            var toggleText = $"[{SpectateInputActions.GetBindingText(inputActions.ToggleModeAction)}] Toggle Mode";
            // Lines are joined with a newline only when something is already there.
            spectateText = string.IsNullOrEmpty(spectateText) ? toggleText : $"{spectateText}\n{toggleText}";
            shownHints++;
        }

        var spectatedPlayer = localPlayer.spectatedPlayerScript;

        // Shown only when the reset action was built, freecam is active, and a player is being
        // spectated.
        if (SpectateInputActions.HasFreecamResetAction
            && Plugin.CurrentMode == SpectateMode.Freecam
            && spectatedPlayer != null)
        {
            var resetText =
                $"[{SpectateInputActions.GetBindingText(inputActions.ResetFreecamAction)}] Reset freecam to {spectatedPlayer.playerUsername}";
            spectateText = string.IsNullOrEmpty(spectateText) ? resetText : $"{spectateText}\n{resetText}";
            shownHints++;
        }

        if (Config.ShowZoomHint.Value && Plugin.CurrentMode == SpectateMode.Vanilla)
        {
            var zoomText = $"[Scroll] Zoom: [{CurrentZoomDistance:0.0} / {Config.MaxZoomDistance.Value:0.0}]";
            spectateText = string.IsNullOrEmpty(spectateText) ? zoomText : $"{spectateText}\n{zoomText}";
            shownHints++;
        }

        if (Config.ShowBrightnessHint.Value)
        {
            // Shows the current brightness against a fixed 800 figure, both without decimals.
            var brightnessText = $"[Shift + Scroll] Light: [{FreecamMode.CurrentBrightness:0} / {800f:0}]";
            spectateText = string.IsNullOrEmpty(spectateText) ? brightnessText : $"{spectateText}\n{brightnessText}";
            shownHints++;
        }

        // With every hint disabled, the original layout is kept.
        if (shownHints == 0)
        {
            __instance.holdButtonToEndGameEarlyMeter.rectTransform.anchoredPosition = _holdButtonToEndGameEarlyMeterPosition;
            __instance.holdButtonToEndGameEarlyVotesText.rectTransform.anchoredPosition = _holdButtonToEndGameEarlyVotesTextPosition;

            return;
        }

        // Example: three hints move both elements 27 units down from their stored positions.
        var verticalOffset = -9f * shownHints;

        __instance.holdButtonToEndGameEarlyMeter.rectTransform.anchoredPosition =
            _holdButtonToEndGameEarlyMeterPosition + new Vector2(0f, verticalOffset);

        __instance.holdButtonToEndGameEarlyVotesText.rectTransform.anchoredPosition =
            _holdButtonToEndGameEarlyVotesTextPosition + new Vector2(0f, verticalOffset);

        // Hints go above any existing text from the game.
        __instance.holdButtonToEndGameEarlyText.text = string.IsNullOrEmpty(holdButtonText)
            ? spectateText
            : $"{spectateText}\n{holdButtonText}";
    }
}
