/*
 * Turns off CullFactory culling on the spectate camera while the local player spectates in Freecam
 * mode, or in Vanilla mode with the camera clipping through walls, and puts back the earlier
 * setting once neither holds. The late update postfix finds or adds the CameraCullingOptions
 * component only the first time culling must go off. SetCullingDisabled saves the component's
 * value before its first change, so restoring keeps whatever was set before. At round end the
 * setting is restored and the reference dropped.
 */
using CullFactory.Behaviours.API;
using GameNetcodeStuff;
using HarmonyLib;

namespace BasedSpectate.Compat;

internal static class CullFactoryCompat
{
    private static CameraCullingOptions _cameraOptions = null!;
    /// <summary>
    /// True while this code holds culling off; _wasCullingDisabled keeps the value from before.
    /// </summary>
    private static bool _spectateCullingDisabled;
    private static bool _wasCullingDisabled;

    [HarmonyPatch(typeof(PlayerControllerB), nameof(PlayerControllerB.LateUpdate))]
    [HarmonyPostfix]
    private static void PlayerControllerBLateUpdatePostfix(PlayerControllerB __instance)
    {
        if ((!__instance.IsOwner || (__instance.IsServer && !__instance.isHostPlayerObject)) &&
            !__instance.isTestingPlayer)
        {
            return;
        }

        // FirstPerson mode, and a living player, never disable culling.
        var shouldDisableCulling = __instance.isPlayerDead && Plugin.CurrentMode switch
        {
            SpectateMode.Freecam => Config.DisableCullFactoryCulling.Value,
            SpectateMode.Vanilla => Config.CameraClipsThroughWalls.Value,
            _ => false
        };

        if (shouldDisableCulling && _cameraOptions == null)
        {
            _cameraOptions = __instance.playersManager.spectateCamera.GetComponent<CameraCullingOptions>();
            if (_cameraOptions == null)
                _cameraOptions = __instance.playersManager.spectateCamera.gameObject.AddComponent<CameraCullingOptions>();
        }

        SetCullingDisabled(shouldDisableCulling);
    }

    [HarmonyPatch(typeof(StartOfRound), nameof(StartOfRound.OnDestroy))]
    [HarmonyPrefix]
    private static void StartOfRoundOnDestroyPrefix()
    {
        SetCullingDisabled(false);
        _cameraOptions = null!;
    }

    private static void SetCullingDisabled(bool disabled)
    {
        if (_cameraOptions == null)
        {
            _cameraOptions = null!;
            _spectateCullingDisabled = false;
            return;
        }

        if (disabled)
        {
            // The old value is saved only on the change to disabled, so later frames don't save
            // this code's own true.
            if (!_spectateCullingDisabled)
            {
                _wasCullingDisabled = _cameraOptions.DisableCulling;
                Utils.Log.Debug("Disabled CullFactory culling for spectating.");
            }

            _cameraOptions.DisableCulling = true;
        }
        else if (_spectateCullingDisabled)
        {
            _cameraOptions.DisableCulling = _wasCullingDisabled;
            Utils.Log.Debug("Restored CullFactory culling settings.");
        }

        _spectateCullingDisabled = disabled;
    }
}
