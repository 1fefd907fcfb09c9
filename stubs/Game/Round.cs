// Stand-in for the game's round, HUD and managers (StartOfRound, HUDManager, GameNetworkManager, TimeOfDay,
// IngamePlayerSettings, QuickMenuManager, GrabbableObject, AdjacentRoomCullingModified): a plain stand-in
// that builds its own parts in Awake and keeps the fields the plug-in reads as plain public fields.
using System.Runtime.CompilerServices;
using DunGen;
using GameNetcodeStuff;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

public class StartOfRound : MonoBehaviour
{
    public static StartOfRound Instance = null!;

    public Camera spectateCamera = null!;
    public Camera? activeCamera;
    public Behaviour occlusionCuller = null!;
    public Volume blackSkyVolume = null!;
    public PlayerControllerB localPlayerController = null!;
    public PlayerControllerB[] allPlayerScripts = [];
    /// <summary>While true the game leaves the spectate camera alone.</summary>
    public bool overrideSpectateCamera;

    public void Awake()
    {
        Instance = this;
        spectateCamera = new GameObject("SpectateCamera").AddComponent<Camera>();
        occlusionCuller = new GameObject("OcclusionCuller").AddComponent<Behaviour>();
        blackSkyVolume = new GameObject("BlackSkyVolume").AddComponent<Volume>();
        blackSkyVolume.weight = 0f;
    }

    /// <summary>The round's end; Instance keeps pointing at the destroyed round, which compares equal to null.</summary>
    public void OnDestroy()
    {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SwitchCamera(Camera newCamera) => activeCamera = newCamera;

    /// <summary>The game-over view looks down on the local player from 10 above.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetSpectateCameraToGameOverMode(bool enableGameOver)
    {
        if (!enableGameOver)
            return;
        var pivot = localPlayerController.spectateCameraPivot;
        spectateCamera.transform.position = pivot.position + Vector3.up * 10f;
        spectateCamera.transform.LookAt(pivot);
    }

    public void SetOcclusionCullerToPosition(Vector3 cameraPosition) => occlusionCuller.transform.position = cameraPosition;
}

public class HUDManager : MonoBehaviour
{
    public Image holdButtonToEndGameEarlyMeter = null!;
    public TextMeshProUGUI holdButtonToEndGameEarlyVotesText = null!;
    public TextMeshProUGUI holdButtonToEndGameEarlyText = null!;
    public bool clockVisible = true;

    public void Awake()
    {
        holdButtonToEndGameEarlyText = new GameObject("EndEarlyText").AddComponent<TextMeshProUGUI>();
        holdButtonToEndGameEarlyText.rectTransform.anchoredPosition = new Vector2(0f, -20f);
        holdButtonToEndGameEarlyMeter = new GameObject("EndEarlyMeter").AddComponent<Image>();
        holdButtonToEndGameEarlyMeter.rectTransform.anchoredPosition = new Vector2(0f, -40f);
        holdButtonToEndGameEarlyVotesText = new GameObject("EndEarlyVotes").AddComponent<TextMeshProUGUI>();
        holdButtonToEndGameEarlyVotesText.rectTransform.anchoredPosition = new Vector2(0f, -60f);
    }

    /// <summary>The game's own end-early prompt, shown while the local player is dead.</summary>
    public void Update()
    {
        var localPlayer = GameNetworkManager.Instance != null ? GameNetworkManager.Instance.localPlayerController : null;
        holdButtonToEndGameEarlyText.text = localPlayer != null && localPlayer.isPlayerDead ? "Hold [Q] : Vote to leave early" : "";
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetClockVisible(bool visible) => clockVisible = visible;
}

public class GameNetworkManager : MonoBehaviour
{
    public static GameNetworkManager Instance = null!;

    public PlayerControllerB? localPlayerController;

    public void Awake() => Instance = this;
}

public class TimeOfDay : MonoBehaviour
{
    public static TimeOfDay Instance = null!;

    public Light? sunDirect;
    public Light? sunIndirect;

    public void Awake()
    {
        Instance = this;
        sunDirect = new GameObject("SunDirect").AddComponent<Light>();
        sunIndirect = new GameObject("SunIndirect").AddComponent<Light>();
    }
}

public class IngamePlayerSettings : MonoBehaviour
{
    public static IngamePlayerSettings Instance = null!;

    public Settings settings = new();

    public void Awake() => Instance = this;

    public class Settings
    {
        public int lookSensitivity = 10;
        public bool invertYAxis;
    }
}

public class QuickMenuManager : MonoBehaviour
{
    public bool isMenuOpen;
}

public class GrabbableObject : MonoBehaviour
{
    public bool isHeld;
    public bool isPocketed;
    /// <summary>The holder the item is drawn at.</summary>
    public Transform? parentObject;
}

public class AdjacentRoomCullingModified : MonoBehaviour
{
    public List<Tile> tiles = [];
    public List<Door> doors = [];

    /// <summary>Keeps the rooms and doors whose renderers are drawn.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateRendererLists(List<Tile> tiles, List<Door> doors)
    {
        this.tiles = tiles;
        this.doors = doors;
    }
}

namespace DunGen
{
    public class Tile : MonoBehaviour;

    public class Door : MonoBehaviour;
}
