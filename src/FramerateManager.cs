/*
 * Works out a target frame rate and publishes it to PluginState.TargetFps. In FPFC mode it also
 * turns QualitySettings.vSyncCount on or off. Changes to the config and scene changes only set a
 * dirty flag, and Update does the recomputation at most once per frame. After each scene change a
 * coroutine marks the state dirty at the end of the frame and then once a second for four seconds,
 * so the target is recomputed several times while the new scene starts up.
 */
using System.Collections;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.XR;

namespace BelbeVo
{
    [UsedImplicitly]
    internal class FramerateManager : MonoBehaviour
    {
        private const int MinimalFramerate = 60;
        private const int MaximalFramerate = 244;

        private FramerateSettings _settings;
        private bool _enabled;

        private bool _isDirty;
        private bool _vSyncActive;

        /// <summary>
        /// Uses the XR display's refresh rate, rounded, when a display subsystem reports one, and
        /// otherwise the screen's refresh rate. The result is clamped to 60..244, so a 72.0 Hz
        /// headset gives 72, a 300 Hz monitor gives 244 and a 50 Hz screen gives 60.
        /// </summary>
        private static int DeviceRefreshRate
        {
            get
            {
                XRDisplaySubsystem displaySubsystem = XRSubsystemHelper.GetCurrentDisplaySubsystem();
                int refreshRate = Screen.currentResolution.refreshRate;

                if (displaySubsystem != null && displaySubsystem.TryGetDisplayRefreshRate(out float rawRate))
                    refreshRate = Mathf.RoundToInt(rawRate);

                return Mathf.Clamp(refreshRate, MinimalFramerate, MaximalFramerate);
            }
        }

        private void Start()
        {
            SceneManager.activeSceneChanged += OnActiveSceneChanged;
            PluginConfig.Instance.EnabledOV.AddStateListener(OnEnabledChanged, this);
            PluginConfig.Instance.FramerateSettingsOV.AddStateListener(OnFramerateSettingsChanged, this);
        }

        private void OnDestroy()
        {
            SceneManager.activeSceneChanged -= OnActiveSceneChanged;
            PluginConfig.Instance.EnabledOV.RemoveStateListener(OnEnabledChanged);
            PluginConfig.Instance.FramerateSettingsOV.RemoveStateListener(OnFramerateSettingsChanged);
        }

        private void Update()
        {
            UpdateIfDirty();
        }

        private void OnEnabledChanged(bool value, ObservableValueState state)
        {
            _enabled = value;
            MarkDirty();
        }

        private void OnFramerateSettingsChanged(FramerateSettings value, ObservableValueState state)
        {
            _settings = value;
            MarkDirty();
        }

        /// <summary>
        /// Stopping the running coroutines first means a quick series of scene changes restarts the
        /// burst of recomputes instead of stacking several of them.
        /// </summary>
        private void OnActiveSceneChanged(Scene previousScene, Scene nextScene)
        {
            StopAllCoroutines();
            StartCoroutine(SceneStartCoroutine());
        }

        private IEnumerator SceneStartCoroutine()
        {
            yield return new WaitForEndOfFrame();
            MarkDirty();

            for (int i = 0; i < 4; i++)
            {
                yield return new WaitForSeconds(1);
                MarkDirty();
            }
        }

        private void MarkDirty()
        {
            _isDirty = true;
        }

        private void UpdateIfDirty()
        {
            // The flag is cleared before the work is done, so a MarkDirty raised while applying
            // the values causes another pass on the next frame rather than being lost.
            if (!_isDirty)
                return;

            _isDirty = false;

            // VSync is only handled in FPFC mode. The VR path ignores both _enabled and the VSync
            // setting.
            if (PluginState.InFPFC.Value)
            {
                if (_enabled && _settings.VSync)
                    EnableVSync();
                else
                    DisableVSync();

                UpdateFramerateFPFC();
            }
            else
                UpdateFramerateVR();
        }

        private void UpdateFramerateVR()
        {
            if (_settings.OverrideTargetFramerateVR > 0)
                ApplyTargetFPS(_settings.OverrideTargetFramerateVR);
            else
                ApplyTargetFPS(DeviceRefreshRate);
        }

        /// <summary>
        /// A positive FPFC override wins, and ForceFPFCFramerate also writes it to
        /// Application.targetFrameRate. Without an override, an active vSync gives the device rate;
        /// otherwise a positive Application.targetFrameRate is used, and a non-positive one becomes
        /// 60. For example, vSync off with targetFrameRate -1 gives 60.
        /// </summary>
        private void UpdateFramerateFPFC()
        {
            if (_settings.OverrideTargetFramerateFPFC > 0)
            {
                ApplyTargetFPS(_settings.OverrideTargetFramerateFPFC);

                if (_settings.ForceFPFCFramerate)
                {
                    Application.targetFrameRate = _settings.OverrideTargetFramerateFPFC;
                    Plugin.Log.Debug("Forced application framerate: " + Application.targetFrameRate);
                }
            }
            else
            {
                if (QualitySettings.vSyncCount > 0)
                    ApplyTargetFPS(DeviceRefreshRate);
                else
                    ApplyTargetFPS(Application.targetFrameRate > 0 ? Application.targetFrameRate : MinimalFramerate);
            }
        }

        private void EnableVSync()
        {
            int oldValue = QualitySettings.vSyncCount;

            if (oldValue != 1)
            {
                QualitySettings.vSyncCount = 1;
                Plugin.Log.Debug($"EnableVSync: {oldValue} -> {QualitySettings.vSyncCount}");
            }

            _vSyncActive = true;
        }

        /// <summary>
        /// Only undoes vSync that this class turned on, so a vSyncCount set elsewhere is left alone
        /// when _vSyncActive is false.
        /// </summary>
        private void DisableVSync()
        {
            if (!_vSyncActive)
                return;

            int oldValue = QualitySettings.vSyncCount;
            QualitySettings.vSyncCount = 0;
            Plugin.Log.Debug($"DisableVSync: {oldValue} -> {QualitySettings.vSyncCount}");

            _vSyncActive = false;
        }

        /// <summary>
        /// Values below 10 are raised to 10 before publishing; an override of 5 publishes 10.
        /// </summary>
        private void ApplyTargetFPS(int value)
        {
            const int MinFps = 10;

            if (value < MinFps)
            {
                Plugin.Log.Debug($"Target FPS is sus too low ({value})! {MinFps} will be used!");
                value = MinFps;
            }

            Plugin.Log.Debug("TargetFPS set: " + value);
            PluginState.TargetFps.SetValue(value, this);
        }
    }
}
