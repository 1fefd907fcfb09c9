/*
 * Shows a spectated player from their own viewpoint by hiding their body and head cosmetics,
 * turning on their first-person arms, and moving their held item to the local item holder. Follow
 * does the full setup only when the player changes. On repeat calls for the same player it only
 * rescans head cosmetics and the held item. Static lists record exactly which renderers and arms
 * were changed, so StopFollowing, also reached by passing null to Follow, undoes only those
 * changes and resets all state.
 */
using GameNetcodeStuff;
using UnityEngine;
using System.Collections.Generic;

namespace BasedSpectate.Patches;

internal static class FirstPersonMode
{
    private static PlayerControllerB? _player;
    private static Transform? _head;
    private static SkinnedMeshRenderer? _shownArms;
    private static GrabbableObject? _heldItem;
    private static readonly List<Transform> HeadChildren = [];
    private static readonly List<Renderer> HeadRenderers = [];
    private static readonly List<Renderer> HiddenRenderers = [];

    /// <summary>
    /// Returns the spectated player only when first-person mode is active, the spectator is dead
    /// and past the game-over animation, no override camera is set, and the spectate camera is the
    /// active one. It also returns null if the target is dead or not player-controlled.
    /// </summary>
    internal static PlayerControllerB? FollowedPlayer(PlayerControllerB spectator)
    {
        var playersManager = spectator.playersManager;

        if (Plugin.CurrentMode != SpectateMode.FirstPerson ||
            !spectator.isPlayerDead ||
            spectator.isInGameOverAnimation > 0f ||
            playersManager.overrideSpectateCamera ||
            playersManager.activeCamera != playersManager.spectateCamera)
        {
            return null;
        }

        var player = spectator.spectatedPlayerScript;

        return player != null && player.isPlayerControlled && !player.isPlayerDead
            ? player
            : null;
    }

    internal static void Follow(PlayerControllerB player)
    {
        if (player == null)
        {
            StopFollowing();
            return;
        }

        var switchedPlayer = player != _player;

        if (switchedPlayer)
        {
            StopFollowing();
            _player = player;
            // If this path is missing, Find gives null and HideHeadCosmetics then does nothing.
            _head = player.transform.Find("ScavengerModel/metarig/spine/spine.001/spine.002/spine.003/spine.004");

            var arms = player.thisPlayerModelArms;

            // Arms are recorded only if this code enabled them, so StopFollowing never hides arms
            // that were already showing.
            if (!arms.enabled)
            {
                arms.enabled = true;
                _shownArms = arms;
            }

            HideRenderer(player.thisPlayerModel);
            HideRenderer(player.thisPlayerModelLOD1);
            HideRenderer(player.thisPlayerModelLOD2);

            Utils.Log.Debug($"Started spectating {player.playerUsername} in first person.");
        }

        // This runs on every call, so cosmetics attached after the switch are still hidden.
        HideHeadCosmetics(switchedPlayer);

        GrabbableObject? item = player.currentlyHeldObjectServer;

        // A pocketed or no-longer-held item counts as no item.
        if (item != null && (!item.isHeld || item.isPocketed))
            item = null;

        // When the item changes, the previous one goes back to the server holder before a new one
        // can be taken.
        if (item != _heldItem)
            RestoreHeldItem();

        // Only an item still attached to the server holder is moved; RestoreHeldItem moves it back
        // only if it is still on the local holder.
        if (item == null || item.parentObject != player.serverItemHolder)
            return;

        item.parentObject = player.localItemHolder;
        _heldItem = item;
    }

    private static void HideHeadCosmetics(bool switchedPlayer)
    {
        if (_head == null)
            return;

        var childCount = _head.childCount;
        // A rescan happens on a player switch, a change in child count, or a different child at
        // any index. For example, 3 children growing to 4 triggers one.
        var changed = switchedPlayer || childCount != HeadChildren.Count;

        for (var i = 0; !changed && i < childCount; i++)
            changed = _head.GetChild(i) != HeadChildren[i];

        if (!changed)
            return;

        HeadChildren.Clear();

        for (var i = 0; i < childCount; i++)
            HeadChildren.Add(_head.GetChild(i));

        // Inactive children are included, and the list's previous contents are replaced.
        _head.GetComponentsInChildren(true, HeadRenderers);

        foreach (var renderer in HeadRenderers)
            HideRenderer(renderer);
    }

    private static void HideRenderer(Renderer renderer)
    {
        // Renderers already switched off are left alone and left unrecorded, so a restore never
        // shows something other code hid, and no renderer is listed twice.
        if (renderer.forceRenderingOff)
            return;

        renderer.forceRenderingOff = true;
        HiddenRenderers.Add(renderer);
    }

    private static void RestoreHeldItem()
    {
        if (_heldItem != null && _player != null && _heldItem.parentObject == _player.localItemHolder)
            _heldItem.parentObject = _player.serverItemHolder;

        _heldItem = null;
    }

    internal static void StopFollowing()
    {
        if (_player != null)
            Utils.Log.Debug($"Stopped spectating {_player.playerUsername} in first person.");

        RestoreHeldItem();

        if (_shownArms != null)
            _shownArms.enabled = false;

        // Renderers destroyed since they were hidden compare equal to null under Unity and are
        // skipped.
        foreach (var renderer in HiddenRenderers)
        {
            if (renderer != null)
                renderer.forceRenderingOff = false;
        }

        HiddenRenderers.Clear();
        HeadChildren.Clear();
        HeadRenderers.Clear();
        _shownArms = null;
        _head = null;
        _player = null;
    }
}
