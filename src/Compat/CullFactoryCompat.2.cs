/*
 * Turns off CullFactory's culling on the spectate camera while the local player is dead, and puts
 * back the earlier setting afterwards. Each LateUpdate of the locally controlled player decides
 * whether culling should be off: freecam follows DisableCullFactoryCulling, and vanilla spectating
 * follows CameraClipsThroughWalls. A CameraCullingOptions component is fetched or added only when
 * first needed. SetCullingDisabled saves the component's own DisableCulling value on entering the
 * disabled state and writes it back on leaving it. Round teardown restores the value and drops the
 * cached component.
 */
using CullFactory.Behaviours.API;
using GameNetcodeStuff;
using HarmonyLib;
using BasedSpectate.Patches;
using BasedSpectate.Utils;

namespace BasedSpectate.Compat;

internal static class CullFactoryCompat
{
    /// <summary>
    /// Null until culling first needs disabling, and cleared again when StartOfRound is destroyed.
    /// </summary>
    private static CameraCullingOptions _cameraOptions;

    /// <summary>
    /// True while this class holds DisableCulling on, so the saved value is captured and restored
    /// once per disabled span.
    /// </summary>
    private static bool _spectateCullingDisabled;

    /// <summary>
    /// The component's DisableCulling value from before this class forced it on.
    /// </summary>
    private static bool _wasCullingDisabled;

    [HarmonyPatch(typeof(PlayerControllerB), nameof(PlayerControllerB.LateUpdate))]
    [HarmonyPostfix]
    private static void PlayerControllerBLateUpdatePostfix(PlayerControllerB __instance)
    {
        // Only the owner's own controller proceeds, and not a server copy that isn't the host's
        // object. A testing player always proceeds.
        if ((!__instance.IsOwner || __instance is { IsServer: true, isHostPlayerObject: false })
            && !__instance.isTestingPlayer)
        {
            return;
        }

        // Example: dead in freecam with DisableCullFactoryCulling true gives true, dead in vanilla
        // mode uses CameraClipsThroughWalls instead, and alive always gives false.
        var disabled = __instance.isPlayerDead
            && (Plugin.CurrentMode == SpectateMode.Freecam
                ? Config.DisableCullFactoryCulling.Value
                : Config.CameraClipsThroughWalls.Value);

        if (disabled && _cameraOptions == null)
        {
            _cameraOptions = __instance.playersManager.spectateCamera.GetComponent<CameraCullingOptions>();

            if (_cameraOptions == null)
            {
                _cameraOptions = __instance.playersManager.spectateCamera.gameObject.AddComponent<CameraCullingOptions>();
            }
        }

        // Runs every frame, so reviving or switching mode restores culling on the first frame it
        // happens.
        SetCullingDisabled(disabled);
    }

    [HarmonyPatch(typeof(StartOfRound), nameof(StartOfRound.OnDestroy))]
    [HarmonyPrefix]
    private static void StartOfRoundOnDestroyPrefix()
    {
        // Restore before dropping the reference, because SetCullingDisabled needs the component to
        // write the saved value back.
        SetCullingDisabled(false);
        _cameraOptions = null;
    }

    private static void SetCullingDisabled(bool disabled)
    {
        // Unity's == also treats a destroyed component as null. With no component there is nothing
        // to restore, so the flag is cleared and a later disabled frame captures afresh.
        if (_cameraOptions == null)
        {
            _cameraOptions = null;
            _spectateCullingDisabled = false;
            return;
        }

        if (disabled)
        {
            // Capture only on the first disabled frame; later frames would otherwise save this
            // class's own true.
            if (!_spectateCullingDisabled)
            {
                _wasCullingDisabled = _cameraOptions.DisableCulling;
                Log.Debug("Disabled CullFactory culling for spectating.");
            }

            _cameraOptions.DisableCulling = true;
        }
        else if (_spectateCullingDisabled)
        {
            // Reached only if this class had disabled culling, so a value it never touched is left
            // alone.
            _cameraOptions.DisableCulling = _wasCullingDisabled;
            Log.Debug("Restored CullFactory culling settings.");
        }

        _spectateCullingDisabled = disabled;
    }
}
