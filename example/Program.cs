// The host's part: loads the plug-in as BepInEx does, then plays one short round as the game does and
// prints, after each step, the death screen's end-early text and where the spectate camera is.
// Usage: dotnet run --project example [-- GUID...], each GUID a plug-in loaded beside this one.
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using GameNetcodeStuff;
using LethalCompanyInputUtils;
using UnityEngine;
using UnityEngine.InputSystem;

// As BepInEx: register the loaded plug-ins, then start the one in the plug-in's assembly.
foreach (var guid in args.Prepend(LethalCompanyInputUtilsPlugin.ModId))
    Chainloader.PluginInfos[guid] = new PluginInfo(new BepInPlugin(guid, guid, "1.0.0"));
var pluginType = Assembly.Load("BasedSpectateMode").GetTypes().Single(t => t.GetCustomAttribute<BepInPlugin>() != null);
new GameObject("BepInEx_Manager").AddComponent(pluginType);

// As the game: devices, settings, the round, the HUD and two players.
var keyboard = InputSystem.AddDevice<Keyboard>();
var mouse = InputSystem.AddDevice<Mouse>();
new GameObject("IngamePlayerSettings").AddComponent<IngamePlayerSettings>();
new GameObject("TimeOfDay").AddComponent<TimeOfDay>();
var network = new GameObject("GameNetworkManager").AddComponent<GameNetworkManager>();
var round = new GameObject("StartOfRound").AddComponent<StartOfRound>();
var hud = new GameObject("HUDManager").AddComponent<HUDManager>();
var local = new GameObject("Player").AddComponent<PlayerControllerB>();
var other = new GameObject("Player (1)").AddComponent<PlayerControllerB>();
local.IsOwner = local.IsServer = local.isHostPlayerObject = true;
local.playerUsername = "Alice";
other.playerUsername = "Bob";
other.TeleportPlayer(new Vector3(0f, 0f, 10f));
round.localPlayerController = network.localPlayerController = local;
round.SwitchCamera(local.gameplayCamera);
// A wall 2 behind Bob's eye, for the vanilla camera to stop at.
var wall = new GameObject("Wall").AddComponent<BoxCollider>();
wall.center = new Vector3(0f, 2f, 8f);
wall.size = new Vector3(10f, 10f, 0.2f);

Step("Alive", () => { });
Step("Alice dies; the game switches to the spectate camera on Bob", () =>
{
    local.isPlayerDead = true;
    local.spectatedPlayerScript = other;
    local.spectateCameraPivot.position = other.playerEye.position;
    round.SwitchCamera(round.spectateCamera);
});
Step("Scroll the wheel 3 notches down (zoom out)", () => mouse.scroll.Set(new Vector2(0f, -360f)));
Step("Shift + scroll 2 notches up (light)", () =>
{
    keyboard.leftShiftKey.Press();
    mouse.scroll.Set(new Vector2(0f, 240f));
});
keyboard.leftShiftKey.Release();
Step("F1: toggle mode", () => keyboard["f1"].Press());
keyboard["f1"].Release();
Step("Hold W for half a second", () => keyboard["w"].Press(), frames: 30);
keyboard["w"].Release();
Step("LMB: next player", () => mouse.leftButton.Press());
mouse.leftButton.Release();
Step("F1: toggle mode", () => keyboard["f1"].Press());
keyboard["f1"].Release();
Step("F1: toggle mode", () => keyboard["f1"].Press());
keyboard["f1"].Release();
Step("Alice is revived", () =>
{
    local.isPlayerDead = false;
    round.SwitchCamera(local.gameplayCamera);
});

// Runs the frames of one step and one more, so the HUD, updated before the players, shows the result.
void Step(string title, Action input, int frames = 1)
{
    input();
    for (var i = 0; i < frames; i++)
        Engine.RunFrame();
    Engine.RunFrame();
    Console.WriteLine($"== {title}");
    var text = hud.holdButtonToEndGameEarlyText.text;
    Console.WriteLine("   end-early text: " + (text.Length == 0 ? "(none)" : text.Replace("\n", "\n                   ")));
    Console.WriteLine($"   spectate camera: {round.spectateCamera.transform.position}, view: {View()}");
}

// What the screen shows, read off the scene: whose camera, who moves it, and whose body is hidden.
string View() =>
    round.activeCamera != round.spectateCamera ? "Alice's own eyes"
    : round.overrideSpectateCamera ? "free camera"
    : other.thisPlayerModel.forceRenderingOff ? "first person, through Bob's eyes"
    : "orbit around Bob";
