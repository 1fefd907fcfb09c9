/*
 * Acts as the BepInEx entry point that wires the mod together at load. Awake binds the config,
 * seeds the current spectate mode from it, creates the input actions, and then applies Harmony
 * patches. The culling patches depend on whether CullFactory is loaded: its compatibility patches
 * replace the vanilla culling patches. The spectate mode patches are always applied.
 */
using BasedSpectate.Compat;
using BasedSpectate.Patches;
using BasedSpectate.Utils;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Logging;
using HarmonyLib;
using System.Runtime.CompilerServices;

namespace BasedSpectate;

[BepInPlugin(ModGuid, ModName, ModVersion)]
[BepInDependency(LethalConfigGuid, BepInDependency.DependencyFlags.SoftDependency)] // Optional
[BepInDependency(CullFactoryGuid, BepInDependency.DependencyFlags.SoftDependency)] // Optional
[BepInDependency(LethalCompanyInputUtilsGuid, BepInDependency.DependencyFlags.HardDependency)]
internal class Plugin : BaseUnityPlugin
{
    /// <summary>
    /// One Harmony instance, keyed by the mod GUID, applies all of the mod's patches.
    /// </summary>
    private readonly Harmony _harmony = new(ModGuid);

    private const string LethalConfigGuid = "ainavt.lc.lethalconfig";
    private const string CullFactoryGuid = "com.fumiko.CullFactory";
    private const string LethalCompanyInputUtilsGuid = "com.rune580.LethalCompanyInputUtils";

    internal const string ModGuid = "LordaVex.BasedSpectateMode";
    internal const string ModName = "BasedSpectateMode";
    internal const string ModVersion = "1.1.0";

    /// <summary>
    /// Null until Awake assigns it; every Log method writes through it.
    /// </summary>
    internal static ManualLogSource Mls = null!;

    /// <summary>
    /// Holds the active spectate mode shared across the patches; FirstPersonMode.FollowedPlayer
    /// checks it.
    /// </summary>
    internal static SpectateMode CurrentMode { get; set; }

    private void Awake()
    {
        Mls = Logger;
        // Qualified because base.Config is BaseUnityPlugin's ConfigFile, which shadows the static
        // Config class. This must run before Log.Debug, since Log.Debug reads DebugLogging.
        BasedSpectate.Config.Bind(base.Config);
        CurrentMode = BasedSpectate.Config.StartMode.Value;

        // Created after Config.Bind because the action set reads EnableFreecamResetHotkey when it
        // builds its bindings.
        SpectateInputActions.Instance = new SpectateInputActions();

        Log.Debug("Running BasedSpectateMode patches...");

        // The soft dependencies above make BepInEx load these plugins first, so this lookup by
        // GUID is valid inside Awake.
        if (Chainloader.PluginInfos.ContainsKey(LethalConfigGuid))
        {
            LethalConfigCompat.Register();
            Log.Debug("LethalConfig compatibility enabled");
        }

        if (Chainloader.PluginInfos.ContainsKey(CullFactoryGuid))
        {
            PatchCullFactoryCompatibility();
            Log.Debug("CullFactory compatibility enabled");
        }
        else
        {
            _harmony.PatchAll(typeof(DisableVanillaCullingPatches));
        }

        _harmony.PatchAll(typeof(SpectateModePatches));

        Log.Info("BasedSpectateMode loaded.");
    }

    /// <summary>
    /// Keeping the CullFactory patch call in its own method that is never inlined means whatever it
    /// needs is resolved only when the CullFactory branch runs.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
    private void PatchCullFactoryCompatibility()
    {
        _harmony.PatchAll(typeof(CullFactoryCompat));
    }
}
