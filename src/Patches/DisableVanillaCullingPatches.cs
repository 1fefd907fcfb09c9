/*
 * Applied only when CullFactory is absent. While freecam is active, these patches turn off the
 * game's occlusion culler and skip adjacent-room renderer list updates so distant rooms stay
 * visible. When freecam is disabled, the culler is restored. One static flag ties the three
 * patches together.
 */
using BasedSpectate.Behaviours;
using DunGen;
using HarmonyLib;
using System.Collections.Generic;

namespace BasedSpectate.Patches;

internal static class DisableVanillaCullingPatches
{
    private static bool _isFreecamUsingOcclusionCuller;

    [HarmonyPatch(typeof(FreecamMode), nameof(FreecamMode.Enable))]
    [HarmonyPostfix]
    private static void EnablePostfix()
    {
        _isFreecamUsingOcclusionCuller = true;

        if (StartOfRound.Instance.occlusionCuller != null)
            StartOfRound.Instance.occlusionCuller.enabled = false;
    }

    [HarmonyPatch(typeof(FreecamMode), nameof(FreecamMode.Disable))]
    [HarmonyPostfix]
    private static void DisablePostfix()
    {
        // The culler is restored only if Enable actually switched it off. Without this check, a
        // Disable call with no matching Enable would turn on a culler that freecam never touched.
        if (!_isFreecamUsingOcclusionCuller)
            return;

        _isFreecamUsingOcclusionCuller = false;

        if (StartOfRound.Instance.occlusionCuller != null)
            StartOfRound.Instance.occlusionCuller.enabled = true;
    }

    /// <summary>
    /// Returning false makes Harmony skip the original UpdateRendererLists for as long as freecam
    /// holds the flag.
    /// </summary>
    [HarmonyPatch(typeof(AdjacentRoomCullingModified), nameof(AdjacentRoomCullingModified.UpdateRendererLists), [typeof(List<Tile>), typeof(List<Door>)])]
    [HarmonyPrefix]
    private static bool UpdateRendererListsPrefix() => !_isFreecamUsingOcclusionCuller;
}
