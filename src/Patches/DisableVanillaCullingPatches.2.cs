/*
 * Applied only when CullFactory is absent. While freecam is active it switches off the game's
 * occlusion culler and skips the adjacent-room renderer update; it turns the culler back on when
 * freecam ends. One flag links these patches, so the culler is re-enabled only after this class
 * turned it off.
 */
using BasedSpectate.Behaviours;
using HarmonyLib;

namespace BasedSpectate.Patches;

internal static class DisableVanillaCullingPatches
{
    private static bool _isFreecamSpectating;

    [HarmonyPatch(typeof(FreecamMode), nameof(FreecamMode.Enable))]
    [HarmonyPostfix]
    private static void EnablePostfix()
    {
        _isFreecamSpectating = true;

        if (StartOfRound.Instance.occlusionCuller != null)
            StartOfRound.Instance.occlusionCuller.enabled = false;
    }

    [HarmonyPatch(typeof(FreecamMode), nameof(FreecamMode.Disable))]
    [HarmonyPostfix]
    private static void DisablePostfix()
    {
        if (!_isFreecamSpectating)
            return;

        _isFreecamSpectating = false;

        if (StartOfRound.Instance.occlusionCuller != null)
            StartOfRound.Instance.occlusionCuller.enabled = true;
    }

    [HarmonyPatch(
        typeof(AdjacentRoomCullingModified),
        nameof(AdjacentRoomCullingModified.UpdateRendererLists),
        typeof(System.Collections.Generic.List<DunGen.Tile>),
        typeof(System.Collections.Generic.List<DunGen.Door>))]
    [HarmonyPrefix]
    private static bool UpdateRendererListsPrefix() => !_isFreecamSpectating;
}
