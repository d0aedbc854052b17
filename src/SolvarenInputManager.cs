/*
 * Drives both hand devices once per frame and publishes the union of their feature names plus a
 * fixed set of mouse and numpad names. Update polls the left device and then the right, rebuilds
 * the available-feature set if either device reported a change, and then raises OnInputUpdated so
 * listeners read values polled this frame. The device instances, the event and AvailableFeatures
 * are static, so every user shares them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.XR;
using Zenject;

namespace BelbeVo {
    internal class SolvarenInputManager : MonoBehaviour {

        public static readonly SolvarenInputDevice LeftHandDevice = new SolvarenInputDevice(XRNode.LeftHand);
        public static readonly SolvarenInputDevice RightHandDevice = new SolvarenInputDevice(XRNode.RightHand);

        /// <summary>
        /// Display names accepted as inputs alongside XR feature names; TryGetKeyCode maps them to
        /// Unity key codes.
        /// </summary>
        private static readonly Dictionary<string, KeyCode> KeycodeOptions = new Dictionary<string, KeyCode>() {
            { "Left Mouse Button", KeyCode.Mouse0 },
            { "Right Mouse Button", KeyCode.Mouse1 },
            { "Numpad 0", KeyCode.Keypad0 },
            { "Numpad 1", KeyCode.Keypad1 },
            { "Numpad 2", KeyCode.Keypad2 },
            { "Numpad 3", KeyCode.Keypad3 },
            { "Numpad 4", KeyCode.Keypad4 },
            { "Numpad 5", KeyCode.Keypad5 },
            { "Numpad 6", KeyCode.Keypad6 },
            { "Numpad 7", KeyCode.Keypad7 },
            { "Numpad 8", KeyCode.Keypad8 },
            { "Numpad 9", KeyCode.Keypad9 },
        };

        public static event Action OnInputUpdated;

        public static readonly ObservableValue<HashSet<string>> AvailableFeatures = new ObservableValue<HashSet<string>>();

        /// <summary>
        /// Starts true so the first Update publishes a set before any device has reported; that set
        /// always contains at least the key names.
        /// </summary>
        private bool _availableFeaturesDirty = true;

        /// <summary>
        /// A name missing from the table yields KeyCode.None and false.
        /// </summary>
        public static bool TryGetKeyCode(string inputFeatureName, out KeyCode keyCode) {
            if (KeycodeOptions.ContainsKey(inputFeatureName)) {
                keyCode = KeycodeOptions[inputFeatureName];
                return true;
            }

            keyCode = KeyCode.None;
            return false;
        }

        private void Start() {
            LeftHandDevice.OnFeaturesListUpdated += OnAvailableFeaturesChanged;
            RightHandDevice.OnFeaturesListUpdated += OnAvailableFeaturesChanged;
        }

        private void OnDestroy() {
            LeftHandDevice.OnFeaturesListUpdated -= OnAvailableFeaturesChanged;
            RightHandDevice.OnFeaturesListUpdated -= OnAvailableFeaturesChanged;
        }

        private void OnAvailableFeaturesChanged() {
            _availableFeaturesDirty = true;
        }

        private void UpdateAvailableFeaturesIfDirty() {
            if (!_availableFeaturesDirty) {
                return;
            }


            // A new set is built each time, so a previously published value is never changed.
            // Names that both hands share appear only once.
            HashSet<string> availableFeatures = new HashSet<string>();
            foreach (string it in LeftHandDevice.GetAvailableFeatures()) {
                availableFeatures.Add(it);
            }
            foreach (string it in RightHandDevice.GetAvailableFeatures()) {
                availableFeatures.Add(it);
            }
            foreach (string it in KeycodeOptions.Keys) {
                availableFeatures.Add(it);
            }

            AvailableFeatures.SetValue(availableFeatures, this);
            _availableFeaturesDirty = false;
        }

        public void Update() {
            // Devices are polled before the feature set is rebuilt, so a device found during
            // ManualUpdate appears in the same frame's set.
            LeftHandDevice.ManualUpdate();
            RightHandDevice.ManualUpdate();
            UpdateAvailableFeaturesIfDirty();
            OnInputUpdated?.Invoke();
        }
    }
}
