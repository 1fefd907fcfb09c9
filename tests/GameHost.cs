using BasedSpectate;
using BepInEx;
using BepInEx.Bootstrap;
using GameNetcodeStuff;
using HarmonyLib;
using LethalCompanyInputUtils;
using LethalConfig;
using UnityEngine;
using UnityEngine.InputSystem;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BasedSpectate.Tests;

/// <summary>
/// Plays the host for one test: loads the plug-in as BepInEx does (with the given config file text and
/// loaded GUIDs), then builds the game's round with a HUD and players, the first one local.
/// </summary>
internal sealed class GameHost
{
    internal const string CullFactoryGuid = "com.fumiko.CullFactory";
    internal const string LethalConfigGuid = "ainavt.lc.lethalconfig";

    internal readonly StringWriter Output = new();
    internal readonly string ConfigPath;
    internal readonly Keyboard Keyboard;
    internal readonly Mouse Mouse;
    internal readonly StartOfRound Round;
    internal readonly HUDManager Hud;
    internal readonly PlayerControllerB Local;
    internal readonly PlayerControllerB[] Players;

    internal GameHost(string config = "", string[]? guids = null, int players = 3)
    {
        Engine.UnloadScene();
        new Harmony(Plugin.ModGuid).UnpatchAll(Plugin.ModGuid);
        InputSystem.RemoveAllDevices();
        Chainloader.PluginInfos.Clear();
        LethalConfigManager.Items.Clear();
        LethalConfigManager.AutoGenSkipped.Clear();

        var directory = Directory.CreateTempSubdirectory("spectate");
        Directory.SetCurrentDirectory(directory.FullName);
        ConfigPath = Path.Combine(directory.FullName, "BepInEx", "config", Plugin.ModGuid + ".cfg");
        Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath)!);
        File.WriteAllText(ConfigPath, config);
        Console.SetOut(Output);

        foreach (var guid in (guids ?? []).Append(LethalCompanyInputUtilsPlugin.ModId))
            Chainloader.PluginInfos[guid] = new PluginInfo(new BepInPlugin(guid, guid, "1.0.0"));
        new GameObject("BepInEx_Manager").AddComponent<Plugin>();

        Keyboard = InputSystem.AddDevice<Keyboard>();
        Mouse = InputSystem.AddDevice<Mouse>();
        new GameObject("IngamePlayerSettings").AddComponent<IngamePlayerSettings>();
        new GameObject("TimeOfDay").AddComponent<TimeOfDay>();
        var network = new GameObject("GameNetworkManager").AddComponent<GameNetworkManager>();
        Round = new GameObject("StartOfRound").AddComponent<StartOfRound>();
        Hud = new GameObject("HUDManager").AddComponent<HUDManager>();
        Players = Enumerable.Range(0, players).Select(i => new GameObject($"Player {i}").AddComponent<PlayerControllerB>()).ToArray();
        for (var i = 0; i < players; i++)
        {
            Players[i].TeleportPlayer(new Vector3(0f, 0f, 10f * i));
            Players[i].playerUsername = $"Player {i}";
        }
        Local = Players[0];
        Local.IsOwner = Local.IsServer = Local.isHostPlayerObject = true;
        Round.localPlayerController = network.localPlayerController = Local;
        Round.SwitchCamera(Local.gameplayCamera);
        Frames(2);
    }

    internal Transform Camera => Round.spectateCamera.transform;

    internal string HintText => Hud.holdButtonToEndGameEarlyText.text;

    /// <summary>The local player dies spectating the given player; the game switches to the spectate camera.</summary>
    internal void Die(int spectated = 1)
    {
        Local.isPlayerDead = true;
        Local.spectatedPlayerScript = Players[spectated];
        Local.spectateCameraPivot.position = Players[spectated].playerEye.position;
        Round.SwitchCamera(Round.spectateCamera);
        Frames(2);
    }

    internal void Revive()
    {
        Local.isPlayerDead = false;
        Round.SwitchCamera(Local.gameplayCamera);
        Frames(2);
    }

    /// <summary>Presses the key or mouse button for one frame, then releases it; one more frame lets the HUD show it.</summary>
    internal void Tap(string control)
    {
        var button = control switch
        {
            "LMB" => Mouse.leftButton,
            "RMB" => Mouse.rightButton,
            _ => Keyboard[control]
        };
        button.Press();
        Engine.RunFrame();
        button.Release();
        Engine.RunFrame();
    }

    /// <summary>Turns the wheel by the given notches (positive is up) for one frame, with Shift held if asked; then one more frame.</summary>
    internal void Scroll(float notches, bool shift = false)
    {
        if (shift)
            Keyboard.leftShiftKey.Press();
        Mouse.scroll.Set(new Vector2(0f, 120f * notches));
        Engine.RunFrame();
        Keyboard.leftShiftKey.Release();
        Engine.RunFrame();
    }

    internal void Frames(int count)
    {
        for (var i = 0; i < count; i++)
            Engine.RunFrame();
    }

    internal static void AssertNear(Vector3 expected, Vector3 actual, float tolerance = 0.01f) =>
        Assert.True(Vector3.Distance(expected, actual) < tolerance, $"expected {expected}, got {actual}");
}
