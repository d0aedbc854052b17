/*
 * Wraps one XR node's input device and exposes its bool, float and Vector2 features as named float
 * values. The device is looked up lazily, at most once per second until it is found, and on
 * success each supported feature usage is wrapped; Vector2 features split into separate x and y
 * getters. ManualUpdate reads fresh values into the wrappers, and GetFeatureValue returns the last
 * value read. OnFeaturesListUpdated fires whenever the feature tables are rebuilt, including when
 * they end up empty.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.XR;

namespace BelbeVo {
    public partial class SolvarenInputDevice {
        /// <summary>
        /// Raised after every rebuild attempt, even one that leaves the tables empty.
        /// </summary>
        public event Action OnFeaturesListUpdated;

        private readonly XRNode _xrNode;
        /// <summary>
        /// Minimum number of seconds between device lookups while uninitialized.
        /// </summary>
        private const float PollCooldownSeconds = 1f;

        private InputDevice _inputDevice;
        private bool _initialized;
        private float _lastPollTime;

        /// <summary>
        /// ManualUpdate polls the wrappers, while reads go through the getters keyed by name. A
        /// Vector2 feature adds one wrapper but two getters.
        /// </summary>
        private readonly List<IFeatureWrapper> _featureWrappers = new List<IFeatureWrapper>();
        private readonly Dictionary<string, IFeatureValueGetter> _featureValueGetters = new Dictionary<string, IFeatureValueGetter>();

        public SolvarenInputDevice(XRNode xrNode) {
            _xrNode = xrNode;
        }

        private void LazyInit() {
            if (_initialized) {
                return;
            }

            // _lastPollTime starts at 0, so no lookup happens before Time.time reaches 1: a call
            // at 0.4 s returns here, and the first lookup happens at 1.0 s or later.
            if (Time.time - _lastPollTime < PollCooldownSeconds) {
                return;
            }
            _lastPollTime = Time.time;

            _inputDevice = InputDevices.GetDeviceAtXRNode(_xrNode);
            if (!_inputDevice.isValid) {
                return;
            }

            // A device that is valid but whose features cannot be listed stays uninitialized and
            // is tried again after the cooldown.
            if (!TryUpdateFeaturesList()) {
                return;
            }

            _initialized = true;
        }

        public IEnumerable<string> GetAvailableFeatures() {
            LazyInit();
            // Returns the dictionary's live key view, which changes when the tables are rebuilt.
            return _featureValueGetters.Keys;
        }

        public float GetFeatureValue(string featureName, bool invert) {
            LazyInit();
            // A null or unknown name reads as released: 0, or 1 when inverted, the same as a false
            // bool wrapper.
            if (featureName == null || !_featureValueGetters.ContainsKey(featureName)) {
                return invert ? 1f : 0;
            }
            return _featureValueGetters[featureName].GetValue(invert);
        }

        private bool TryUpdateFeaturesList() {
            // Because both tables are cleared first, a failed listing leaves them empty and every
            // read falls back to the default.
            _featureWrappers.Clear();
            _featureValueGetters.Clear();
            List<InputFeatureUsage> inputFeatures = new List<InputFeatureUsage>();
            if (!_inputDevice.TryGetFeatureUsages(inputFeatures)) {
                OnFeaturesListUpdated?.Invoke();
                return false;
            }
            // Usages of any other type are skipped. A duplicate name overwrites the earlier getter
            // in the dictionary, but both wrappers stay in the list and are still polled.
            foreach (var it in inputFeatures) {
                if (it.type == typeof(bool)) {
                    BoolFeatureWrapper featureWrapper = new BoolFeatureWrapper(it.As<bool>());
                    _featureWrappers.Add(featureWrapper);
                    _featureValueGetters[featureWrapper.GetName()] = featureWrapper;
                } else if (it.type == typeof(float)) {
                    FloatFeatureWrapper featureWrapper = new FloatFeatureWrapper(it.As<float>());
                    _featureWrappers.Add(featureWrapper);
                    _featureValueGetters[featureWrapper.GetName()] = featureWrapper;
                } else if (it.type == typeof(Vector2)) {
                    Vector2FeatureWrapper featureWrapper = new Vector2FeatureWrapper(it.As<Vector2>());
                    _featureWrappers.Add(featureWrapper);
                    _featureValueGetters[featureWrapper.XValueGetter.GetName()] = featureWrapper.XValueGetter;
                    _featureValueGetters[featureWrapper.YValueGetter.GetName()] = featureWrapper.YValueGetter;
                }
            }

            OnFeaturesListUpdated?.Invoke();
            return true;
        }

        /// <summary>
        /// A failed read drops back to uninitialized when the device is gone, and empties the
        /// feature tables so that nothing reads as held; the next LazyInit looks it up again.
        /// </summary>
        public void ManualUpdate() {
            // LazyInit runs first so that a newly found device is polled in the same frame.
            LazyInit();
            foreach (var featureWrapper in _featureWrappers) {
                // Checked inside the loop because a failed read below can reset the flag; when
                // uninitialized, the loop stops at once.
                if (!_initialized) {
                    return;
                }

                if (!featureWrapper.TryUpdateValue(_inputDevice)) {
                    // If the read failed but the device is still valid, the state is kept and the
                    // loop moves on, leaving this wrapper's previous value in place.
                    _initialized = _inputDevice.isValid;
                    if (!_initialized) {
                        TryUpdateFeaturesList();
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Polls one feature usage from the device into a stored value and reports whether the read
        /// succeeded.
        /// </summary>
        private interface IFeatureWrapper {
            bool TryUpdateValue(InputDevice inputDevice);
        }

        /// <summary>
        /// Reads a stored value as a float, optionally inverted.
        /// </summary>
        private interface IFeatureValueGetter {
            string GetName();
            float GetValue(bool invert);
        }

        private partial class BoolFeatureWrapper : IFeatureWrapper, IFeatureValueGetter {

            private readonly InputFeatureUsage<bool> _inputFeature;
            private bool _value;

            public BoolFeatureWrapper(InputFeatureUsage<bool> inputFeature) {
                _inputFeature = inputFeature;
            }

            public bool TryUpdateValue(InputDevice inputDevice) {
                return inputDevice.TryGetFeatureValue(_inputFeature, out _value);
            }

            public float GetValue(bool invert) {
                // True maps to 1 and false to 0; inverting swaps them.
                return invert
                    ? (_value
                        ? 0f
                        : 1f)
                    : (_value
                        ? 1f
                        : 0f);
            }
        }

        private partial class FloatFeatureWrapper : IFeatureWrapper, IFeatureValueGetter {
            private readonly InputFeatureUsage<float> _inputFeature;
            private float _value;

            public FloatFeatureWrapper(InputFeatureUsage<float> inputFeature) {
                _inputFeature = inputFeature;
            }

            public bool TryUpdateValue(InputDevice inputDevice) {
                return inputDevice.TryGetFeatureValue(_inputFeature, out _value);
            }

            public float GetValue(bool invert) {
                // Inverts as 1 − value, so a trigger at 0.25 reads 0.75.
                return invert
                    ? 1f - _value
                    : _value;
            }
        }

        private partial class Vector2FeatureWrapper : IFeatureWrapper {
            private readonly InputFeatureUsage<Vector2> _inputFeature;

            public readonly ComponentValueGetter XValueGetter;
            public readonly ComponentValueGetter YValueGetter;

            private Vector2 _value;

            public Vector2FeatureWrapper(InputFeatureUsage<Vector2> inputFeature) {
                _inputFeature = inputFeature;

                // Indices 0 and 1 select x and y through Vector2's indexer.
                XValueGetter = new ComponentValueGetter(this, 0, "x");
                YValueGetter = new ComponentValueGetter(this, 1, "y");
            }

            public bool TryUpdateValue(InputDevice inputDevice) {
                return inputDevice.TryGetFeatureValue(_inputFeature, out _value);
            }

            public partial class ComponentValueGetter : IFeatureValueGetter {

                private readonly Vector2FeatureWrapper _featureWrapper;
                private readonly int _itemIndex;
                private readonly string _name;

                public string GetName() => _name;

                public float GetValue(bool invert) {
                    var val = _featureWrapper._value[_itemIndex];
                    // Unlike the float wrapper, inversion negates the component: 0.3 becomes −0.3.
                    return invert ? -val : val;
                }
            }
        }
    }
}
