/*
 * Holds six input trackers, A to F, each turning a configured controller feature or keyboard key
 * into a driver value. ApplySettings gives each tracker its slot's settings and resets its state.
 * UpdateValues then reads each tracker's input for the given saber and stores the result in Value,
 * either directly or as a toggle. A tracker reads the settings stored by its last ApplySettings
 * call.
 */
using UnityEngine;

namespace BelbeVo
{
    internal class InputDriversCollection
    {
        public class InputDriverTracker {
            private bool _wasHigh;
            private bool _toggleValue;
            public float Value;
            private KeyCode _keyCode;
            private bool _useKeyboard;
            private bool _keyDown;
            private InputDriverSettings _settings;

            public void ApplySettings(InputDriverSettings settings)
            {
                _settings = settings;
                _wasHigh = false;
                _toggleValue = false;
                Value = 0f;
                // Keyboard mode is chosen when the feature name resolves to a key code; otherwise
                // a controller device is read by that name.
                _useKeyboard = SolvarenInputManager.TryGetKeyCode(settings.inputFeatureName, out _keyCode);
            }
            
            public void UpdateValue(SaberType saberType)
            {
                float value;
                if (_useKeyboard) 
                {
                    // A key gives only 0 or 1, and invert swaps the two.
                    value = Input.GetKey(_keyCode) ? 1 : 0;
                    if (_settings.invert) value = 1 - value;
                }
                else
                {
                    SolvarenInputDevice device;
                    switch (_settings.source)
                    {
                        case InputDriverSource.LeftController:
                            device = SolvarenInputManager.LeftHandDevice;
                            break;
                        case InputDriverSource.RightController:
                            device = SolvarenInputManager.RightHandDevice;
                            break;
                        // Auto and any other unlisted source follow the saber: the left hand for
                        // SaberA, the right hand otherwise.
                        default:
                            device = saberType == SaberType.SaberA ? 
                                SolvarenInputManager.LeftHandDevice :
                                SolvarenInputManager.RightHandDevice;
                            break;
                    }
                    value = device.GetFeatureValue(_settings.inputFeatureName, _settings.invert);
                }

                if (_settings.isToggle)
                {
                    // With threshold 1, a trigger reaching 1 flips Value from 0 to 1. Value stays
                    // 1 after release and flips back to 0 on the next press.
                    var isHigh = value >= _settings.toggleThreshold;
                    // Value changes only on a crossing of the threshold, so holding the input high
                    // does not keep flipping the toggle.
                    if (isHigh == _wasHigh) return;
                    if (isHigh) _toggleValue = !_toggleValue;
                    Value = _toggleValue ? 1 : 0;
                    _wasHigh = isHigh;
                }
                else
                {
                    Value = value;
                }
            }
        }

        public readonly InputDriverTracker A = new();
        public readonly InputDriverTracker B = new();
        public readonly InputDriverTracker C = new();
        public readonly InputDriverTracker D = new();
        public readonly InputDriverTracker E = new();
        public readonly InputDriverTracker F = new();

        public void ApplySettings(InputDriversConfig settings)
        {
            A.ApplySettings(settings.inputDriverA);
            B.ApplySettings(settings.inputDriverB);
            C.ApplySettings(settings.inputDriverC);
            D.ApplySettings(settings.inputDriverD);
            E.ApplySettings(settings.inputDriverE);
            F.ApplySettings(settings.inputDriverF);
        }
        
        public void UpdateValues(SaberType saberType)
        {
            A.UpdateValue(saberType);
            B.UpdateValue(saberType);
            C.UpdateValue(saberType);
            D.UpdateValue(saberType);
            E.UpdateValue(saberType);
            F.UpdateValue(saberType);
        }
    }
}
