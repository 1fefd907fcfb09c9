// Stand-in for the game's player (GameNetcodeStuff.PlayerControllerB on Unity.Netcode.NetworkBehaviour): a
// plain stand-in. Awake builds the player's parts and joins the round; while the local player is dead,
// LateUpdate places the spectate camera around the pivot, as the game does.
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Unity.Netcode
{
    public class NetworkBehaviour : MonoBehaviour
    {
        /// <summary>
        /// These are plain fields that the host sets, unlike Unity Netcode, where IsOwner and
        /// IsServer are read-only properties worked out from the network session.
        /// </summary>
        public bool IsOwner;
        public bool IsServer;
    }
}

namespace GameNetcodeStuff
{
    public class PlayerControllerB : Unity.Netcode.NetworkBehaviour
    {
        private const float EyeHeight = 2.2f;
        private const float VanillaSpectateDistance = 1.4f;

        public StartOfRound playersManager = null!;
        public ulong playerClientId;
        public string playerUsername = "";
        public bool isHostPlayerObject;
        public bool isTestingPlayer;
        public bool isPlayerControlled;
        public bool isPlayerDead;
        public float isInGameOverAnimation;
        public bool isTypingChat;
        public bool inTerminalMenu;
        public bool inSpecialInteractAnimation;
        public int walkableSurfacesNoPlayersMask = ~0;
        public PlayerControllerB? spectatedPlayerScript;
        public QuickMenuManager quickMenuManager = null!;
        public Camera gameplayCamera = null!;
        public Transform playerEye = null!;
        public Transform spectateCameraPivot = null!;
        public Transform serverItemHolder = null!;
        public Transform localItemHolder = null!;
        public SkinnedMeshRenderer thisPlayerModel = null!;
        public SkinnedMeshRenderer thisPlayerModelLOD1 = null!;
        public SkinnedMeshRenderer thisPlayerModelLOD2 = null!;
        public SkinnedMeshRenderer thisPlayerModelArms = null!;
        public GrabbableObject? currentlyHeldObjectServer;
        public PlayerActions playerActions = new();

        public void Awake()
        {
            gameplayCamera = Part("MainCamera", EyeHeight).AddComponent<Camera>();
            playerEye = Part("PlayerEye", EyeHeight).transform;
            spectateCameraPivot = Part("SpectateCameraPivot", EyeHeight).transform;
            serverItemHolder = Part("ServerItemHolder", 1.5f).transform;
            localItemHolder = Part("LocalItemHolder", 1.5f, gameplayCamera.transform).transform;
            var model = Part("ScavengerModel", 0f);
            thisPlayerModel = model.AddComponent<SkinnedMeshRenderer>();
            thisPlayerModelLOD1 = Part("LOD1", 0f, model.transform).AddComponent<SkinnedMeshRenderer>();
            thisPlayerModelLOD2 = Part("LOD2", 0f, model.transform).AddComponent<SkinnedMeshRenderer>();
            thisPlayerModelArms = Part("ScavengerModelArms", EyeHeight).AddComponent<SkinnedMeshRenderer>();
            thisPlayerModelArms.enabled = false;
            var bone = model.transform;
            foreach (var name in "metarig/spine/spine.001/spine.002/spine.003/spine.004".Split('/'))
                bone = Part(name, EyeHeight, bone).transform;
            quickMenuManager = gameObject.AddComponent<QuickMenuManager>();

            playersManager = StartOfRound.Instance;
            playerClientId = (ulong)playersManager.allPlayerScripts.Length;
            playersManager.allPlayerScripts = [.. playersManager.allPlayerScripts, this];
            playerUsername = $"Player #{playerClientId}";
            isPlayerControlled = true;
        }

        public void LateUpdate()
        {
            if (IsOwner && isPlayerDead)
                RaycastSpectateCameraAroundPivot();
        }

        /// <summary>The game's orbit view: behind the pivot at a fixed distance, looking at it.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RaycastSpectateCameraAroundPivot()
        {
            if (playersManager.overrideSpectateCamera)
                return;
            // No ray is cast here, so the camera always sits 1.4 behind the pivot even with a wall
            // in between. The game casts a ray back from the pivot against
            // walkableSurfacesNoPlayersMask and stops the camera short of what it hits.
            var camera = playersManager.spectateCamera.transform;
            camera.position = spectateCameraPivot.position - spectateCameraPivot.forward * VanillaSpectateDistance;
            camera.LookAt(spectateCameraPivot);
        }

        /// <summary>The game's sound effects for the spectated player; nothing here plays sound.</summary>
        public void SetSpectatedPlayerEffects(bool allPlayersDead)
        {
        }

        /// <summary>Moves the player and all of its parts by the same offset.</summary>
        public void TeleportPlayer(Vector3 pos)
        {
            var offset = pos - transform.position;
            Move(transform);

            void Move(Transform node)
            {
                node.position += offset;
                for (var i = 0; i < node.childCount; i++)
                    Move(node.GetChild(i));
            }
        }

        private GameObject Part(string name, float height, Transform? parent = null)
        {
            var part = new GameObject(name);
            part.transform.SetParent(parent ?? transform);
            part.transform.position = transform.position + Vector3.up * height;
            return part;
        }
    }
}

/// <summary>The game's own input actions; only mouse look is read.</summary>
public class PlayerActions
{
    public MovementActions Movement { get; } = new();

    public class MovementActions
    {
        public InputAction Look { get; } = new("Look", InputActionType.Value, "<Mouse>/delta");
    }
}
