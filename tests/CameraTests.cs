/*
 * Drives the spectate plug-in through GameHost, a simulated round, and checks the camera in the
 * vanilla orbit with wheel zoom, in freecam and in first person. Each test builds a host,
 * sometimes with config text in INI form, and kills the local player with Die. It then taps keys,
 * scrolls or runs frames and reads the camera transform and the objects the plug-in borrows. Taps
 * of f1 after death go from the vanilla view into freecam and then into first person, as the
 * tests' sequences show. Several tests end by switching cameras, reviving or destroying the round
 * object, to check that changed values are put back.
 */
using BasedSpectate.Behaviours;
using UnityEngine;

namespace BasedSpectate.Tests;

public class CameraTests
{
    [Fact]
    public void VanillaZoom_WheelMovesTheZoomBySpeedWithinMinMaxAndTheCameraLooksAtThePivotFromBehind()
    {
        var game = new GameHost();
        var pivot = game.Local.spectateCameraPivot;
        pivot.eulerAngles = new Vector3(20f, 90f, 0f);
        game.Die();

        game.Scroll(-2);

        // Two notches of negative wheel leave the zoom at 2.2 with default settings, so a negative
        // value lengthens the distance. The camera is expected 2.1 behind the pivot, 0.1 nearer
        // than the zoom value reads, and facing along the pivot's forward.
        Assert.Equal(2.2f, SpectateModePatches.CurrentZoomDistance, 3);
        GameHost.AssertNear(pivot.position - pivot.forward * 2.1f, game.Camera.position);
        GameHost.AssertNear(pivot.forward, game.Camera.forward);
        // A scroll far past either end stops at the limits, 15 outward and 1 inward, instead of
        // overshooting.
        game.Scroll(-100);
        Assert.Equal(15f, SpectateModePatches.CurrentZoomDistance);
        game.Scroll(100);
        Assert.Equal(1f, SpectateModePatches.CurrentZoomDistance);
    }

    /// <summary>
    /// The wall, centred at z 9 with depth 0.2, spans z 8.9 to 9.1. When clipping, the camera sits
    /// the full 2.9 back at z 7.1, which matches zoom 3 less the 0.1 gap seen above. Otherwise it
    /// stops at 9.35, 0.25 short of the wall's face at 9.1.
    /// </summary>
    [Theory]
    [InlineData(false, 9.35f)]
    [InlineData(true, 10f - 2.9f)]
    public void VanillaZoom_StopsShortOfAWallUnlessItClipsThroughWalls(bool clips, float cameraZ)
    {
        var game = new GameHost($"[Zoom]\nCamera clips through walls = {clips}\nDefault zoom distance = 3\n");
        // The stub raycast tests every live BoxCollider whatever its layer, so this object counts
        // as a wall as soon as it exists.
        var wall = new GameObject("Wall").AddComponent<BoxCollider>();
        wall.center = new Vector3(0f, 2f, 9f);
        wall.size = new Vector3(10f, 10f, 0.2f);

        game.Die();

        GameHost.AssertNear(new Vector3(0f, 2.2f, cameraZ), game.Camera.position);
    }

    [Fact]
    public void VanillaZoom_DefaultAndZoomAreClampedIntoTheRange()
    {
        // Twenty exceeds the maximum of 10, so dying starts the zoom at 10.
        var game = new GameHost("[Zoom]\nDefault zoom distance = 20\nMaximum zoom distance = 10\n");
        game.Die();
        Assert.Equal(10f, SpectateModePatches.CurrentZoomDistance);

        // Lowering the maximum at runtime pulls the current zoom down to 4 at once, with no frame
        // run in between.
        Config.MaxZoomDistance.Value = 4f;

        Assert.Equal(4f, SpectateModePatches.CurrentZoomDistance);
    }

    [Fact]
    public void Freecam_FliesWithTheKeysEasesToSprintSpeedAndIgnoresKeysWhileTyping()
    {
        var game = new GameHost();
        game.Die();
        game.Tap("f1");
        var start = game.Camera.position;

        // W and space held for 60 frames carry the camera 10 forward and 10 up, to within 0.05,
        // before the sprint key is pressed.
        game.Keyboard["w"].Press();
        game.Keyboard["space"].Press();
        game.Frames(60);
        game.Keyboard["space"].Release();
        GameHost.AssertNear(start + new Vector3(0f, 10f, 10f), game.Camera.position, 0.05f);

        // After 120 frames with shift the ease has settled, so a single frame then moves 50/60, to
        // two decimals.
        game.Keyboard["leftShift"].Press();
        game.Frames(120);
        var before = game.Camera.position;
        game.Frames(1);
        Assert.Equal(50f / 60f, Vector3.Distance(before, game.Camera.position), 2);

        // With chat typing on, ten frames leave the position exactly as it was, although w and
        // shift are still held.
        game.Local.isTypingChat = true;
        before = game.Camera.position;
        game.Frames(10);
        Assert.Equal(before, game.Camera.position);
    }

    [Theory]
    [InlineData(false, 352f)]
    [InlineData(true, 8f)]
    public void Freecam_MouseLooksBySensitivityWithInvertYAndPitchWithin90(bool invert, float pitch)
    {
        var game = new GameHost();
        IngamePlayerSettings.Instance.settings.invertYAxis = invert;
        game.Die();
        game.Tap("f1");

        // A delta of 100 on each axis turns yaw by 8 and pitch by 8. Without invert the pitch goes
        // up to -8, which the transform wraps to 352; with invert it goes down to 8. Comparing
        // strings rounds to two decimals.
        game.Mouse.delta.Set(new Vector2(100f, 100f));
        game.Frames(1);
        Assert.Equal(new Vector3(pitch, 8f, 0f).ToString(), game.Camera.eulerAngles.ToString());

        // A huge vertical delta, downward for each setting, stops the pitch at 90, looking
        // straight down.
        game.Mouse.delta.Set(new Vector2(0f, invert ? 10000f : -10000f));
        game.Frames(1);
        Assert.Equal(90f, game.Camera.eulerAngles.x, 3);
    }

    [Fact]
    public void Freecam_TakesOverTheCameraCullerSkyAndClockAndGivesThemBack()
    {
        var game = new GameHost();
        game.Die();
        game.Tap("f1");
        // Freecam is a component on the spectate camera; entering it enables the component and
        // sets the round's override flag.
        var freecam = game.Round.spectateCamera.GetComponent<FreecamMode>()!;
        Assert.True(freecam.enabled && game.Round.overrideSpectateCamera);

        // At y -100 the culler follows the camera, the black sky volume takes full weight and both
        // sun lights go off. Back at the origin the sky weight drops to 0 and the direct sun
        // returns.
        game.Camera.position = new Vector3(3f, -100f, 4f);
        game.Frames(1);
        Assert.Equal(game.Camera.position, game.Round.occlusionCuller.transform.position);
        Assert.Equal(1f, game.Round.blackSkyVolume.weight);
        Assert.False(TimeOfDay.Instance.sunDirect!.enabled || TimeOfDay.Instance.sunIndirect!.enabled);
        game.Camera.position = Vector3.zero;
        game.Frames(1);
        Assert.Equal(0f, game.Round.blackSkyVolume.weight);
        Assert.True(TimeOfDay.Instance.sunDirect.enabled);

        // While freecam holds the clock, a request to show it is refused; the game-over switch
        // also leaves the camera where freecam put it.
        game.Hud.SetClockVisible(true);
        Assert.False(game.Hud.clockVisible);
        game.Round.SetSpectateCameraToGameOverMode(true);
        Assert.Equal(Vector3.zero, game.Camera.position);

        // The next tap leaves freecam. After further taps and a shift scroll, reviving must leave
        // freecam off, no enabled light named Freecam, and the clock obeying requests again.
        game.Tap("f1");
        Assert.False(freecam.enabled || game.Round.overrideSpectateCamera);
        game.Tap("f1");
        game.Tap("f1");
        game.Scroll(1, shift: true);
        game.Revive();
        Assert.False(freecam.enabled || game.Round.overrideSpectateCamera);
        Assert.DoesNotContain(UnityEngine.Object.FindObjectsOfType<Light>(), l => l.enabled && l.gameObject.name.Contains("Freecam"));
        game.Hud.SetClockVisible(true);
        Assert.True(game.Hud.clockVisible);
    }

    [Fact]
    public void Freecam_StartModeEntersAtThePlayersViewWhenTheGameSwitchesToTheSpectateCamera()
    {
        // With freecam as the start mode, dying enters it directly at the gameplay camera's
        // position and its yaw of 30.
        var game = new GameHost("[General]\nStart spectate mode = Freecam\n");
        game.Local.gameplayCamera.transform.eulerAngles = new Vector3(0f, 30f, 0f);

        game.Die();

        GameHost.AssertNear(game.Local.gameplayCamera.transform.position, game.Camera.position);
        Assert.Equal(30f, game.Camera.eulerAngles.y, 3);
    }

    [Fact]
    public void Freecam_NextPlayerSkipsTheDeadAndUncontrolledWrapsAndPlacesTheCameraBehindThem()
    {
        // With player 2 dead and player 3 uncontrolled, the first left click lands on 4 and the
        // next wraps around to 1. The camera goes 1.4 behind player 4's view and keeps its yaw of
        // 90.
        var game = new GameHost(players: 5);
        game.Players[2].isPlayerDead = true;
        game.Players[3].isPlayerControlled = false;
        var view = game.Players[4].gameplayCamera.transform;
        view.eulerAngles = new Vector3(0f, 90f, 0f);
        game.Die();
        game.Tap("f1");

        game.Tap("LMB");

        Assert.Same(game.Players[4], game.Local.spectatedPlayerScript);
        GameHost.AssertNear(view.position - view.forward * 1.4f, game.Camera.position);
        Assert.Equal(90f, game.Camera.eulerAngles.y, 3);
        game.Tap("LMB");
        Assert.Same(game.Players[1], game.Local.spectatedPlayerScript);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void Freecam_ResetPutsTheCameraBehindTheSpectatedEyeOnlyWithItsSettingOnAtLoad(bool enabled)
    {
        // The setting comes from the config text given at load. With it on, the right button moves
        // the camera 1.4 behind player 1's eye, which faces yaw 180; with it off, the camera stays
        // put.
        var game = new GameHost($"[General]\nEnable freecam reset hotkey = {enabled}\n");
        var eye = game.Players[1].playerEye;
        eye.eulerAngles = new Vector3(0f, 180f, 0f);
        game.Die();
        game.Tap("f1");
        var before = game.Camera.position;

        game.Tap("RMB");

        GameHost.AssertNear(enabled ? eye.position - eye.forward * 1.4f : before, game.Camera.position);
    }

    [Fact]
    public void FirstPerson_TakesThePlayersViewHidesTheirBodyAndRestoresOnlyWhatItChanged()
    {
        var game = new GameHost();
        var target = game.Players[1];
        // The hat sits deep in the target's rig, so first person must hide renderers below the
        // model as well. LOD2 is forced off beforehand to check that the restore leaves it so.
        var hat = new GameObject("Hat").AddComponent<Renderer>();
        hat.transform.SetParent(target.transform.Find("ScavengerModel/metarig/spine/spine.001/spine.002/spine.003/spine.004"));
        target.thisPlayerModelLOD2.forceRenderingOff = true;
        // A flashlight held on the server holder should move to the local holder in first person
        // and back afterwards.
        var item = new GameObject("Flashlight").AddComponent<GrabbableObject>();
        item.isHeld = true;
        item.parentObject = target.serverItemHolder;
        target.currentlyHeldObjectServer = item;
        target.gameplayCamera.transform.eulerAngles = new Vector3(10f, 45f, 0f);
        game.Die();
        game.Tap("f1");

        // The second tap enters first person: the camera takes the target's gameplay camera
        // position and angles, the body, LOD1 and hat are hidden, and the arms are shown.
        game.Tap("f1");

        Assert.Equal(target.gameplayCamera.transform.position, game.Camera.position);
        Assert.Equal(new Vector3(10f, 45f, 0f), game.Camera.eulerAngles);
        Assert.True(target.thisPlayerModel.forceRenderingOff && target.thisPlayerModelLOD1.forceRenderingOff && hat.forceRenderingOff);
        Assert.True(target.thisPlayerModelArms.enabled);
        Assert.Equal(target.localItemHolder, item.parentObject);

        // The third tap undoes just those changes: LOD2 stays forced off and the arms are disabled
        // again.
        game.Tap("f1");
        Assert.False(target.thisPlayerModel.forceRenderingOff || target.thisPlayerModelLOD1.forceRenderingOff || hat.forceRenderingOff);
        Assert.True(target.thisPlayerModelLOD2.forceRenderingOff);
        Assert.False(target.thisPlayerModelArms.enabled);
        Assert.Equal(target.serverItemHolder, item.parentObject);
    }

    [Fact]
    public void FirstPerson_ASwitchOfPlayerOrCameraOrTheRoundsEndRestoresTheFollowedPlayer()
    {
        var game = new GameHost();
        var (first, second) = (game.Players[1], game.Players[2]);
        game.Die();
        game.Tap("f1");
        game.Tap("f1");

        // Changing the spectated player takes a frame to hand first person over: the old target is
        // restored and the new one hidden.
        game.Local.spectatedPlayerScript = second;
        game.Frames(1);
        Assert.False(first.thisPlayerModel.forceRenderingOff || first.thisPlayerModelArms.enabled);
        Assert.True(second.thisPlayerModel.forceRenderingOff && second.thisPlayerModelArms.enabled);
        // Switching to the gameplay camera restores the target at once; switching back needs a
        // frame before it is hidden again.
        game.Round.SwitchCamera(game.Local.gameplayCamera);
        Assert.False(second.thisPlayerModel.forceRenderingOff || second.thisPlayerModelArms.enabled);
        game.Round.SwitchCamera(game.Round.spectateCamera);
        game.Frames(1);
        Assert.True(second.thisPlayerModel.forceRenderingOff);

        // Destroying the round object also restores the followed player.
        UnityEngine.Object.Destroy(game.Round.gameObject);
        Assert.False(second.thisPlayerModel.forceRenderingOff || second.thisPlayerModelArms.enabled);
    }
}
