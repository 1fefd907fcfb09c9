/*
 * BepInEx entry point that wires up the mod in Awake. It keeps the logger, binds config, sets the
 * starting mode, creates the input actions and applies Harmony patches. Optional integrations
 * depend on the loaded plugin list: LethalConfig registration happens only if that plugin is
 * present. The CullFactory compatibility patches and the vanilla culling patches are alternatives,
 * and exactly one set is applied. The spectate mode patches are always applied.
 */
using System.Runtime.CompilerServices;
using BasedSpectate.Compat;
using BasedSpectate.Patches;
using BasedSpectate.Utils;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Logging;
using HarmonyLib;

namespace BasedSpectate;

[BepInPlugin(ModGuid, ModName, ModVersion)]
[BepInDependency(LethalCompanyInputUtilsGuid, BepInDependency.DependencyFlags.HardDependency)]
[BepInDependency(LethalConfigGuid, BepInDependency.DependencyFlags.SoftDependency)]
[BepInDependency(CullFactoryGuid, BepInDependency.DependencyFlags.SoftDependency)]
internal class Plugin : BaseUnityPlugin
{
    private const string LethalConfigGuid = "ainavt.lc.lethalconfig";
    private const string CullFactoryGuid = "com.fumiko.CullFactory";
    private const string LethalCompanyInputUtilsGuid = "com.rune580.LethalCompanyInputUtils";

    internal const string ModGuid = "LordaVex.BasedSpectateMode";
    internal const string ModName = "BasedSpectateMode";
    internal const string ModVersion = "1.0.0";

    /// <summary>
    /// Set first in Awake, before any Log call.
    /// </summary>
    internal static ManualLogSource Mls;

    private readonly Harmony _harmony = new(ModGuid);

    /// <summary>
    /// Shared spectate mode, read and switched by the patches.
    /// </summary>
    internal static SpectateMode CurrentMode { get; set; }

    private void Awake()
    {
        Mls = Logger;

        // Must come before Log.Debug, which reads DebugLogging, and before the input actions,
        // which read EnableFreecamResetHotkey.
        BasedSpectate.Config.Bind(Config);
        CurrentMode = BasedSpectate.Config.StartMode.Value;

        SpectateInputActions.Instance = new SpectateInputActions();
        Log.Debug("Running BasedSpectateMode patches...");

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

        Log.Info($"{ModName} loaded.");
    }

    /// <summary>
    /// A separate, non-inlined method keeps the CullFactory-dependent type out of Awake, so it is
    /// touched only when CullFactory is loaded.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
    private void PatchCullFactoryCompatibility() => _harmony.PatchAll(typeof(CullFactoryCompat));
}
