/*
 * Lets a dead local player move between the game's orbit view, a free-flying camera and a
 * first-person follow view by hooking round start and end, camera switches, the player's late
 * update, spectate camera placement and the HUD update. Static fields carry state between these
 * hooks: the free camera component made once per round, the wheel zoom distance, whether the
 * player was already dead last frame, and HUD anchors captured when the HUD starts. Each frame the
 * late update prefix picks the mode and reads the wheel, the postfix moves the first-person
 * follow, and the orbit raycast prefix places the camera at the zoom distance. The HUD postfix
 * then prints key hints and shifts the vote meter down to make room for them.
 */
using BasedSpectate.Behaviours;
using BasedSpectate.Utils;
using GameNetcodeStuff;
using HarmonyLib;
using UnityEngine;
using UnityEngine.InputSystem;

namespace BasedSpectate.Patches;

internal static class SpectateModePatches
{
    /// <summary>
    /// Set in StartOfRoundAwakePostfix; every other hook dereferences it, so they rely on that
    /// Awake having run first.
    /// </summary>
    private static FreecamMode _freecam = null!;
    /// <summary>
    /// These anchors are the base that every HUD offset is added to, so restoring them undoes any
    /// shift at once.
    /// </summary>
    private static Vector2 _holdButtonToEndGameEarlyMeterPosition;
    private static Vector2 _holdButtonToEndGameEarlyVotesTextPosition;
    private static float _zoomDistance;
    /// <summary>
    /// True from the first dead frame until the player is alive again, so per-death defaults are
    /// reset once per death rather than every frame.
    /// </summary>
    private static bool _wasSpectating;

    /// <summary>
    /// Clamped on read as well as on write, so lowering the max in the settings takes effect
    /// without a wheel move; a stored 12 with max 10 reads as 10.
    /// </summary>
    internal static float CurrentZoomDistance =>
        Mathf.Clamp(_zoomDistance, Config.MinZoomDistance.Value, Config.MaxZoomDistance.Value);

    internal static void ResetZoomDistance()
    {
        // A default outside the range starts in range: default 20 with range 1 to 10 starts at 10.
        _zoomDistance = Mathf.Clamp(
            Config.DefaultZoomDistance.Value,
            Config.MinZoomDistance.Value,
            Config.MaxZoomDistance.Value
        );
        Log.Debug($"Reset spectate zoom distance to {_zoomDistance}.");
    }

    [HarmonyPatch(typeof(StartOfRound), nameof(StartOfRound.Awake))]
    [HarmonyPostfix]
    private static void StartOfRoundAwakePostfix(StartOfRound __instance)
    {
        _freecam = __instance.spectateCamera.gameObject.AddComponent<FreecamMode>();
    }

    [HarmonyPatch(typeof(StartOfRound), nameof(StartOfRound.OnDestroy))]
    [HarmonyPrefix]
    private static void StartOfRoundOnDestroyPrefix()
    {
        FirstPersonMode.StopFollowing();
    }

    [HarmonyPatch(typeof(StartOfRound), nameof(StartOfRound.SwitchCamera))]
    [HarmonyPostfix]
    private static void SwitchCameraPostfix(StartOfRound __instance, Camera newCamera)
    {
        // Leaving the spectate camera ends any first-person follow.
        if (newCamera != __instance.spectateCamera)
            FirstPersonMode.StopFollowing();

        // The free camera runs only when switching to the spectate camera while dead in Freecam
        // mode; any other switch turns it off if it was on.
        if (newCamera == __instance.spectateCamera &&
            __instance.localPlayerController.isPlayerDead &&
            Plugin.CurrentMode == SpectateMode.Freecam)
        {
            _freecam.Enable(__instance.localPlayerController, false);
        }
        else if (_freecam.enabled)
        {
            _freecam.Disable();
        }
    }

    [HarmonyPatch(typeof(StartOfRound), nameof(StartOfRound.SetSpectateCameraToGameOverMode))]
    [HarmonyPrefix]
    private static bool SetSpectateCameraToGameOverModePrefix()
    {
        // Returning false skips the game's game-over camera setup while in Freecam mode.
        return Plugin.CurrentMode != SpectateMode.Freecam;
    }

    [HarmonyPatch(typeof(HUDManager), nameof(HUDManager.SetClockVisible))]
    [HarmonyPrefix]
    // ReSharper disable once RedundantAssignment
    private static void SetClockVisiblePrefix(ref bool visible)
    {
        // Null checks come first because the clock can be set before the network manager or local
        // player exist.
        if (GameNetworkManager.Instance != null &&
            GameNetworkManager.Instance.localPlayerController != null &&
            GameNetworkManager.Instance.localPlayerController.isPlayerDead &&
            Plugin.CurrentMode == SpectateMode.Freecam)
        {
            visible = false;
        }
    }

    [HarmonyPatch(typeof(PlayerControllerB), nameof(PlayerControllerB.LateUpdate))]
    [HarmonyPriority(Priority.First)]
    [HarmonyPrefix]
    private static void PlayerControllerBLateUpdatePrefix(PlayerControllerB __instance)
    {
        // Only the controller this client drives, or a testing player, goes on; all others return
        // at once so they never touch the shared static state.
        if ((!__instance.IsOwner || (__instance.IsServer && !__instance.isHostPlayerObject)) &&
            !__instance.isTestingPlayer)
        {
            return;
        }

        // While alive, the death flag is cleared and the brightness lights are off, so the next
        // death starts from the configured defaults.
        if (!__instance.isPlayerDead)
        {
            _wasSpectating = false;
            Plugin.CurrentMode = Config.StartMode.Value;
            _freecam.DisableBrightnessLights();
            return;
        }

        if (!_wasSpectating)
        {
            Plugin.CurrentMode = Config.StartMode.Value;
            ResetZoomDistance();
            FreecamMode.CurrentBrightness = 0;
            _wasSpectating = true;
        }

        // While typing, in the terminal or in a menu, keys and the wheel are not read as spectate
        // input.
        var chatting =
            __instance.isTypingChat || __instance.inTerminalMenu || __instance.quickMenuManager.isMenuOpen;

        // With toggling off, the mode is pinned to the configured start mode every frame.
        if (!Config.EnableModeToggle.Value)
        {
            Plugin.CurrentMode = Config.StartMode.Value;
        }
        else if (!chatting && SpectateInputActions.Instance.ToggleModeAction.WasPressedThisFrame())
        {
            // Cycles Vanilla, Freecam, FirstPerson, then back to Vanilla; any other value also
            // goes to Vanilla.
            Plugin.CurrentMode = Plugin.CurrentMode switch
            {
                SpectateMode.Vanilla => SpectateMode.Freecam,
                SpectateMode.Freecam => SpectateMode.FirstPerson,
                _ => SpectateMode.Vanilla
            };
            Log.Debug($"Switched spectate mode to {Plugin.CurrentMode}.");
        }

        if (Plugin.CurrentMode == SpectateMode.Freecam)
        {
            // The override flag makes the orbit raycast prefix hand control back to the game, and
            // the return skips the zoom and brightness handling below.
            __instance.playersManager.overrideSpectateCamera = true;
            _freecam.Enable(__instance, true);
            return;
        }
        else if (_freecam.enabled)
        {
            _freecam.Disable();
        }

        _freecam.UpdateBrightnessLights();

        if (__instance.playersManager.overrideSpectateCamera || chatting || __instance.inSpecialInteractAnimation)
            return;

        var mouse = Mouse.current;
        if (mouse is null)
            return;

        // The y value is non-zero only on frames where the wheel moved.
        var scrollY = mouse.scroll.ReadValue().y;
        if (!Mathf.Approximately(scrollY, 0))
        {
            // With the modifier held, the wheel sets brightness in any non-Freecam mode; without
            // it, it zooms only in Vanilla.
            if (SpectateInputActions.ScrollWheelModifierIsPressed())
            {
                FreecamMode.AdjustBrightness(scrollY);
            }
            else if (Plugin.CurrentMode == SpectateMode.Vanilla)
            {
                // With a wheel reporting 120 per notch and speed 1, one notch up gives 120 / -120
                // * 1 = -1, so a distance of 5 becomes 4; scrolling up moves closer.
                _zoomDistance = Mathf.Clamp(
                    _zoomDistance + scrollY / -120f * Config.ZoomSpeed.Value,
                    Config.MinZoomDistance.Value,
                    Config.MaxZoomDistance.Value
                );
            }
        }

        // Refreshed again so a brightness change made this frame shows at once.
        _freecam.UpdateBrightnessLights();
    }

    [HarmonyPatch(typeof(PlayerControllerB), nameof(PlayerControllerB.LateUpdate))]
    [HarmonyPostfix]
    private static void PlayerControllerBLateUpdatePostfix(PlayerControllerB __instance)
    {
        // Runs for every controller, but acts only for the local one, after the game's own late
        // update has run.
        if (__instance == __instance.playersManager.localPlayerController)
            FirstPersonMode.Follow(FirstPersonMode.FollowedPlayer(__instance));
    }

    [HarmonyPatch(typeof(PlayerControllerB), nameof(PlayerControllerB.RaycastSpectateCameraAroundPivot))]
    [HarmonyPrefix]
    private static bool RaycastSpectateCameraAroundPivotPrefix(PlayerControllerB __instance)
    {
        // The game's own placement runs for other players' controllers, for a living player, and
        // while the spectate camera is overridden.
        if ((!__instance.IsOwner || (__instance.IsServer && !__instance.isHostPlayerObject)) &&
            !__instance.isTestingPlayer || !__instance.isPlayerDead || __instance.playersManager.overrideSpectateCamera)
        {
            return true;
        }

        // A followed player's gameplay camera pose is copied exactly, and the game's orbit code is
        // skipped.
        var target = FirstPersonMode.FollowedPlayer(__instance);
        if (target != null)
        {
            target.gameplayCamera.transform.GetPositionAndRotation(out var position, out var rotation);
            __instance.playersManager.spectateCamera.transform.SetPositionAndRotation(position, rotation);
            return false;
        }

        // Non-Vanilla modes with no followed player fall back to the game's placement.
        if (Plugin.CurrentMode != SpectateMode.Vanilla)
            return true;

        // Points backwards from the pivot, the side the orbit camera sits on.
        var ray = new Ray(__instance.spectateCameraPivot.position, -__instance.spectateCameraPivot.forward);
        var spectateCameraTransform = __instance.playersManager.spectateCamera.transform;
        var zoomDistance = CurrentZoomDistance;
        // With clipping on, or no wall hit, the camera sits 0.1 short of full zoom; otherwise it
        // sits 0.25 short of the wall, so zoom 5 with a wall at 3 puts it 2.75 from the pivot.
        spectateCameraTransform.position =
            Config.CameraClipsThroughWalls.Value ||
            !Physics.Raycast(ray, out var hit, zoomDistance, __instance.walkableSurfacesNoPlayersMask,
                QueryTriggerInteraction.Ignore)
                ? ray.GetPoint(zoomDistance - 0.1f)
                : ray.GetPoint(hit.distance - 0.25f);
        // Aiming after moving keeps the pivot centred at any distance.
        spectateCameraTransform.LookAt(__instance.spectateCameraPivot);
        return false;
    }

    [HarmonyPatch(typeof(HUDManager), nameof(HUDManager.Awake))]
    [HarmonyPostfix]
    private static void HUDManagerAwakePostfix(HUDManager __instance)
    {
        _holdButtonToEndGameEarlyMeterPosition =
            __instance.holdButtonToEndGameEarlyMeter.rectTransform.anchoredPosition;
        _holdButtonToEndGameEarlyVotesTextPosition =
            __instance.holdButtonToEndGameEarlyVotesText.rectTransform.anchoredPosition;
    }

    [HarmonyPatch(typeof(HUDManager), nameof(HUDManager.Update))]
    [HarmonyPostfix]
    private static void HUDManagerUpdatePostfix(HUDManager __instance)
    {
        if (GameNetworkManager.Instance == null || GameNetworkManager.Instance.localPlayerController == null)
            return;

        var localPlayer = GameNetworkManager.Instance.localPlayerController;
        if (!localPlayer.isPlayerDead)
        {
            __instance.holdButtonToEndGameEarlyMeter.rectTransform.anchoredPosition =
                _holdButtonToEndGameEarlyMeterPosition;
            __instance.holdButtonToEndGameEarlyVotesText.rectTransform.anchoredPosition =
                _holdButtonToEndGameEarlyVotesTextPosition;
            return;
        }

        // The game's own text is read before it is replaced, so it can be kept below the added
        // hints.
        var vanillaHintText = __instance.holdButtonToEndGameEarlyText.text;
        var hintText = string.Empty;
        var lines = 0;
        var actions = SpectateInputActions.Instance;
        if (Config.ShowNextPlayerHint.Value)
        {
            hintText = $"[{SpectateInputActions.GetBindingText(actions.NextPlayerAction)}] Next Player";
            lines++;
        }

        if (Config.EnableModeToggle.Value && Config.ShowToggleModeHint.Value)
        {
            var toggleModeHint =
                $"[{SpectateInputActions.GetBindingText(actions.ToggleModeAction)}] Toggle Mode";
            // Each hint is joined with a newline and counted, and the count drives the HUD shift
            // below.
            hintText = string.IsNullOrEmpty(hintText) ? toggleModeHint : hintText + '\n' + toggleModeHint;
            lines++;
        }

        var spectatedPlayer = localPlayer.spectatedPlayerScript;
        // The pattern binds the reset action only when it exists, and the hint needs a spectated
        // player to name.
        if (actions.ResetFreecamAction is { } action && Plugin.CurrentMode == SpectateMode.Freecam &&
            spectatedPlayer != null)
        {
            var resetFreecamHint =
                $"[{SpectateInputActions.GetBindingText(action)}] Reset freecam to {spectatedPlayer.playerUsername}";
            hintText = string.IsNullOrEmpty(hintText) ? resetFreecamHint : hintText + '\n' + resetFreecamHint;
            lines++;
        }

        if (Config.ShowZoomHint.Value && Plugin.CurrentMode == SpectateMode.Vanilla)
        {
            var zoomHint = $"[Scroll] Zoom: [{CurrentZoomDistance:0.0} / {Config.MaxZoomDistance.Value:0.0}]";
            hintText = string.IsNullOrEmpty(hintText) ? zoomHint : hintText + '\n' + zoomHint;
            lines++;
        }

        if (Config.ShowBrightnessHint.Value)
        {
            var brightnessHint =
                $"[Shift + Scroll] Light: [{FreecamMode.CurrentBrightness:0} / {FreecamMode.MaximumBrightness:0}]";
            hintText = string.IsNullOrEmpty(hintText) ? brightnessHint : hintText + '\n' + brightnessHint;
            lines++;
        }

        // With no hints, the anchors are restored and the game's text is left as is.
        if (lines == 0)
        {
            __instance.holdButtonToEndGameEarlyMeter.rectTransform.anchoredPosition =
                _holdButtonToEndGameEarlyMeterPosition;
            __instance.holdButtonToEndGameEarlyVotesText.rectTransform.anchoredPosition =
                _holdButtonToEndGameEarlyVotesTextPosition;
            return;
        }

        // The shift is 9 units down per line, so three hints put the meter 27 below its captured
        // anchor; it is always added to the captured base, so it never builds up frame to frame.
        var offset = new Vector2(0f, -9f * lines);
        __instance.holdButtonToEndGameEarlyMeter.rectTransform.anchoredPosition =
            _holdButtonToEndGameEarlyMeterPosition + offset;
        __instance.holdButtonToEndGameEarlyVotesText.rectTransform.anchoredPosition =
            _holdButtonToEndGameEarlyVotesTextPosition + offset;
        __instance.holdButtonToEndGameEarlyText.text = string.IsNullOrEmpty(vanillaHintText)
            ? hintText
            : hintText + '\n' + vanillaHintText;
    }
}
