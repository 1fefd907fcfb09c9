/*
 * Checks how freecam treats the game's occlusion culler, the room-list culling component and
 * CullFactory's per-camera options. Each is changed only while needed, and the value found
 * beforehand is put back.
 */
using BasedSpectate.Behaviours;
using CullFactory.Behaviours.API;
using DunGen;
using UnityEngine;

namespace BasedSpectate.Tests;

public class CullingTests
{
    [Fact]
    public void VanillaCulling_CullerOffAndRoomListsFrozenWhileFreecamIsOn()
    {
        var game = new GameHost();
        var rooms = new GameObject("Rooms").AddComponent<AdjacentRoomCullingModified>();
        game.Die();
        game.Tap("f1");

        Assert.False(game.Round.occlusionCuller.enabled);
        var tiles = new List<Tile>();
        // While freecam is on, the component keeps its old tile list rather than taking the one
        // passed; after leaving, it takes the passed list again.
        rooms.UpdateRendererLists(tiles, []);
        Assert.NotSame(tiles, rooms.tiles);

        game.Tap("f1");
        Assert.True(game.Round.occlusionCuller.enabled);
        rooms.UpdateRendererLists(tiles, []);
        Assert.Same(tiles, rooms.tiles);
    }

    [Fact]
    public void VanillaCulling_ACullerThatFreecamDidNotTurnOffStaysOff()
    {
        var game = new GameHost();
        // The culler is already off before freecam, so Disable must not turn it on.
        game.Round.occlusionCuller.enabled = false;

        game.Round.spectateCamera.GetComponent<FreecamMode>()!.Disable();

        Assert.False(game.Round.occlusionCuller.enabled);
    }

    [Fact]
    public void CullFactory_CullingOffWhileDeadInFreecamWithItsSettingThenTheEarlierValue()
    {
        var game = new GameHost("[Compatibility]\nDisable CullFactory culling in freecam = true\n", [GameHost.CullFactoryGuid]);
        game.Die();
        // With CullFactory present, the options component appears only on entering freecam. It
        // then disables CullFactory's culling while the vanilla culler stays on.
        Assert.Null(game.Round.spectateCamera.GetComponent<CameraCullingOptions>());

        game.Tap("f1");
        var options = game.Round.spectateCamera.GetComponent<CameraCullingOptions>()!;
        Assert.True(options.DisableCulling);
        Assert.True(game.Round.occlusionCuller.enabled);

        game.Tap("f1");
        Assert.False(options.DisableCulling);

        // A value set by hand outside freecam is what remains after the following taps.
        options.DisableCulling = true;
        game.Tap("f1");
        game.Tap("f1");
        game.Tap("f1");
        Assert.True(options.DisableCulling);
    }

    [Fact]
    public void CullFactory_VanillaClippingThroughWallsFindsTheCamerasOptionsAndRestoresThemAtTheRoundsEnd()
    {
        var game = new GameHost("[Zoom]\nCamera clips through walls = true\n", [GameHost.CullFactoryGuid]);
        // Options added before death are found and, with clipping through walls on, switched to
        // disabled culling, then restored when the round ends.
        var options = game.Round.spectateCamera.gameObject.AddComponent<CameraCullingOptions>();
        game.Die();
        Assert.True(options.DisableCulling);

        UnityEngine.Object.Destroy(game.Round.gameObject);

        Assert.False(options.DisableCulling);
    }
}
