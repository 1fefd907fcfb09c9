// Stand-in for the one member of BepInEx's Harmony fork that the plug-in calls and Lib.Harmony lacks:
// PatchAll(Type), which applies the method-level [HarmonyPatch] attributes of one class through Lib.Harmony.
namespace HarmonyLib;

public static class HarmonyExtensions
{
    public static void PatchAll(this Harmony harmony, Type type) => harmony.CreateClassProcessor(type).Patch();
}
