/*
 * Drives a free-flying spectator view for a dead local player by moving this component's own
 * transform every frame. Enable detaches the object, sets its start pose and turns on
 * StartOfRound's spectate-camera override. LateUpdate then handles the sky and sun for heights
 * below -80, player cycling, reset, brightness and fly movement, and hands off to Disable once the
 * player is gone or alive again. Brightness is a static value shared by every instance and applied
 * to four directional lights that Awake creates and OnDestroy destroys.
 */
using BasedSpectate.Utils;
using GameNetcodeStuff;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering.HighDefinition;

namespace BasedSpectate.Behaviours;

internal class FreecamMode : MonoBehaviour
{
    private const float MoveSpeed = 10f;
    private const float MinBrightness = 0f;
    /// <summary>
    /// Upper brightness limit. UpdateBrightnessLights scales it by 0.01, so 800 gives a light
    /// intensity of 8.
    /// </summary>
    internal const float MaximumBrightness = 800f;

    private readonly Light[] _lights = new Light[4];
    /// <summary>
    /// Static, so the chosen brightness carries over between Enable calls and between instances.
    /// </summary>
    internal static float CurrentBrightness { get; set; }

    private PlayerControllerB _player;
    private float _pitch;
    private float _currentMoveSpeed;

    /// <summary>
    /// A scroll of 120 adds 200, so four such steps go from 0 to the 800 cap. Negative scroll
    /// lowers the value, and it is clamped at 0.
    /// </summary>
    internal static void AdjustBrightness(float scroll)
    {
        CurrentBrightness = Mathf.Clamp(CurrentBrightness + scroll / 120f * 200f, MinBrightness, MaximumBrightness);
    }

    /// <summary>
    /// Builds four shadowless directional lights: two tilted 50 and 120 degrees about X, and two at
    /// 50 degrees turned to +90 and -90 yaw. They are separate unparented objects, so they do not
    /// follow this transform.
    /// </summary>
    private void Awake()
    {
        for (var i = 0; i < _lights.Length; i++)
        {
            Vector3 eulerAngles = i switch { 0 => new Vector3(50f, 0f, 0f), 1 => new Vector3(120f, 0f, 0f), 2 => new Vector3(50f, 90f, 0f), _ => new Vector3(50f, -90f, 0f) };

            var lightObj = new GameObject($"{MyPluginInfo.PLUGIN_NAME} Freecam Light {i}");
            var light = lightObj.AddComponent<Light>();
            var hdLight = lightObj.AddComponent<HDAdditionalLightData>();
            // DontSave keeps these runtime-only objects out of saved scenes.
            lightObj.hideFlags = HideFlags.DontSave;
            lightObj.transform.eulerAngles = eulerAngles;
            light.type = LightType.Directional;
            light.shadows = LightShadows.None;
            light.enabled = false;
            hdLight.affectsVolumetric = false;
            _lights[i] = light;
        }

        _currentMoveSpeed = MoveSpeed;
        // Starting disabled keeps LateUpdate from running until Enable is called.
        enabled = false;
    }

    internal void Enable(PlayerControllerB playerController, bool keepCurrentCameraPosition)
    {
        // A repeat call for the player already being followed keeps the current pose and speed.
        if (enabled && _player == playerController)
        {
            return;
        }

        _player = playerController;
        _currentMoveSpeed = MoveSpeed;

        // Detach from player hierarchy
        transform.SetParent(null);

        if (!keepCurrentCameraPosition)
        {
            Transform playerCameraTransform = playerController.gameplayCamera.transform;
            // With keepCurrentCameraPosition false, the view starts exactly at the player's
            // gameplay camera.
            transform.SetPositionAndRotation(playerCameraTransform.position, playerCameraTransform.rotation);
        }

        // eulerAngles.x is in 0..360, so a pitch of 350 becomes -10, which lets the -90..90 clamp
        // in LateUpdate work.
        _pitch = transform.eulerAngles.x;
        if (_pitch > 180f)
        {
            _pitch -= 360f;
        }

        StartOfRound.Instance.overrideSpectateCamera = true;
        enabled = true;
    }

    internal void Disable()
    {
        if (!enabled)
        {
            return;
        }

        DisableBrightnessLights();
        enabled = false;
        _player = null;

        // Checked for null because OnDestroy also calls this, and StartOfRound may already be gone
        // then.
        if (StartOfRound.Instance != null)
        {
            StartOfRound.Instance.overrideSpectateCamera = false;
        }
    }

    private void LateUpdate()
    {
        // Freecam only runs while the player exists and is dead, and shuts itself off otherwise.
        if (_player == null || !_player.isPlayerDead)
        {
            Disable();
            return;
        }

        // Into Space (y < -80)
        var intoSpace = transform.position.y < -80f;

        // Override StartOfRound's per-frame camera management
        StartOfRound.Instance.overrideSpectateCamera = true;
        // These environment updates run before the menu check below, so they still happen while
        // chat, the terminal or the quick menu is open.
        StartOfRound.Instance.SetOcclusionCullerToPosition(transform.position);
        StartOfRound.Instance.blackSkyVolume.weight = intoSpace ? 1f : 0f;

        // Disable sun lights in Into Space
        TimeOfDay timeOfDay = TimeOfDay.Instance;
        if (timeOfDay.sunDirect != null && timeOfDay.sunIndirect != null)
        {
            timeOfDay.sunDirect.enabled = !intoSpace;
            timeOfDay.sunIndirect.enabled = !intoSpace;
        }

        // Input, lights and movement are skipped while the player is typing or in a menu, so the
        // lights keep their last state.
        if (_player.isTypingChat || _player.inTerminalMenu || _player.quickMenuManager.isMenuOpen)
        {
            return;
        }

        SpectateInputActions spectateInputActions = SpectateInputActions.Instance;

        // Next player — cycle from the currently spectated player, skipping dead / uncontrolled
        if (spectateInputActions.NextPlayerAction.WasPressedThisFrame())
        {
            PlayerControllerB[] allPlayerScripts = StartOfRound.Instance.allPlayerScripts;
            // Cycling starts after the spectated player's client id, or after the player's own id
            // if nobody is spectated. That id is used directly as an index into allPlayerScripts.
            int currentIndex = _player.spectatedPlayerScript == null
                ? (int)_player.playerClientId
                : (int)_player.spectatedPlayerScript.playerClientId;

            // Tries each slot at most once and wraps with the modulo, so with ids 0..3 and a
            // current id of 3 it checks 0, 1, 2, 3. If no one qualifies, nothing changes.
            for (var offset = 0; offset < allPlayerScripts.Length; offset++)
            {
                currentIndex = (currentIndex + 1) % allPlayerScripts.Length;
                PlayerControllerB candidate = allPlayerScripts[currentIndex];
                if (candidate == _player || candidate.isPlayerDead || !candidate.isPlayerControlled)
                {
                    continue;
                }

                _player.spectatedPlayerScript = candidate;
                _player.SetSpectatedPlayerEffects(false);

                Transform candidateCamera = candidate.gameplayCamera.transform;
                var startDistance = Mathf.Clamp(Config.DefaultZoomDistance.Value, Config.MinZoomDistance.Value, Config.MaxZoomDistance.Value);
                // Places the view behind the target's gameplay camera, looking its way, at the
                // default zoom distance clamped to the configured min and max.
                transform.SetPositionAndRotation(candidateCamera.position - candidateCamera.forward * startDistance, candidateCamera.rotation);
                _pitch = transform.eulerAngles.x;
                if (_pitch > 180f)
                {
                    _pitch -= 360f;
                }

                Log.Debug($"Started spectating {candidate.playerUsername} in freecam.");
                break;
            }
        }

        // Reset freecam to the spectated player
        if (SpectateInputActions.HasFreecamResetAction && spectateInputActions.ResetFreecamAction.WasPressedThisFrame())
        {
            PlayerControllerB spectatedPlayer = _player.spectatedPlayerScript;
            if (spectatedPlayer != null)
            {
                // Reset measures from playerEye, while Next player measures from gameplayCamera.
                Transform spectatedCamera = spectatedPlayer.playerEye;
                var resetDistance = Mathf.Clamp(Config.DefaultZoomDistance.Value, Config.MinZoomDistance.Value, Config.MaxZoomDistance.Value);
                transform.SetPositionAndRotation(spectatedCamera.position - spectatedCamera.forward * resetDistance, spectatedCamera.rotation);
                _pitch = transform.eulerAngles.x;
                if (_pitch > 180f)
                {
                    _pitch -= 360f;
                }

                Log.Debug($"Reset freecam to {spectatedPlayer.playerUsername}.");
            }
        }

        // Scroll wheel with the modifier held adjusts brightness.
        if (Mouse.current is { } mouse)
        {
            float scrollY = mouse.scroll.ReadValue().y;
            if (!Mathf.Approximately(scrollY, 0f))
            {
                if (SpectateInputActions.ScrollWheelModifierIsPressed())
                {
                    // Brightness
                    AdjustBrightness(scrollY);
                }
            }
        }

        UpdateBrightnessLights();

        var inputVelocity = new Vector2(
            (spectateInputActions.MoveRightAction.IsPressed() ? 1f : 0f) - (spectateInputActions.MoveLeftAction.IsPressed() ? 1f : 0f),
            (spectateInputActions.MoveForwardAction.IsPressed() ? 1f : 0f) - (spectateInputActions.MoveBackwardAction.IsPressed() ? 1f : 0f));

        // Keeps diagonals from being faster: (1,1) has sqrMagnitude 2 and becomes about (0.707,
        // 0.707). Vertical input is added later and is not part of this normalization.
        if (inputVelocity.sqrMagnitude > 1f)
        {
            inputVelocity.Normalize();
        }

        // Mouse / stick look
        Vector2 lookDelta = IngamePlayerSettings.Instance.settings.lookSensitivity * 0.008f * _player.playerActions.Movement.Look.ReadValue<Vector2>();
        if (!IngamePlayerSettings.Instance.settings.invertYAxis)
        {
            // The raw look Y is flipped unless the game's invert setting is on.
            lookDelta.y *= -1f;
        }

        transform.Rotate(0f, lookDelta.x, 0f, Space.Self);
        _pitch = Mathf.Clamp(_pitch + lookDelta.y, -90f, 90f);
        // Yaw is applied in local space, then the angles are rebuilt from the clamped pitch with
        // zero roll, so the view cannot tilt sideways.
        transform.eulerAngles = new Vector3(_pitch, transform.eulerAngles.y, 0f);

        float targetMoveSpeed = spectateInputActions.SprintAction.IsPressed() ? MoveSpeed * 5f : MoveSpeed;
        // Eases toward 50 while sprinting and 10 otherwise. At 60 fps the factor 12*dt is 0.2, so
        // each frame covers a fifth of the remaining gap.
        _currentMoveSpeed = Mathf.Lerp(_currentMoveSpeed, targetMoveSpeed, 12f * Time.deltaTime);

        var upInput = (spectateInputActions.MoveUpAction.IsPressed() ? 1f : 0f) - (spectateInputActions.MoveDownAction.IsPressed() ? 1f : 0f);
        Vector3 moveVector = transform.right * inputVelocity.x + transform.forward * inputVelocity.y + Vector3.up * upInput;
        transform.position += _currentMoveSpeed * Time.deltaTime * moveVector;
    }

    internal void UpdateBrightnessLights()
    {
        var intensity = CurrentBrightness * 0.01f;
        // A brightness of 0 turns the lights off instead of leaving them at zero intensity.
        var shouldBeEnabled = !Mathf.Approximately(CurrentBrightness, MinBrightness);

        foreach (Light light in _lights)
        {
            light.enabled = shouldBeEnabled;
            light.intensity = intensity;
        }
    }

    internal void DisableBrightnessLights()
    {
        foreach (Light light in _lights)
        {
            // Null checks cover lights whose objects were already destroyed.
            if (light != null)
            {
                light.enabled = false;
            }
        }
    }

    private void OnDestroy()
    {
        Disable();
        foreach (Light light in _lights)
        {
            if (light != null)
            {
                Destroy(light.gameObject);
            }
        }
    }
}
