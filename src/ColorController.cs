/*
 * Turns a saber type and colour settings into an HSB transform published on HsbTransform,
 * recomputing it in Update only while _isDirty is set. Initialize subscribes to the saber type,
 * the settings and both note colours, and OnDestroy removes the same subscriptions. Each callback
 * stores what it needs and marks the state dirty. In NotesColor mode hue, saturation and value
 * come from the note colour for this saber's hand; in other modes they come from the settings,
 * with the hue advancing over time.
 */
using UnityEngine;

namespace BelbeVo
{
    public class ColorController : MonoBehaviour
    {
        private IObservableValue<SaberType> _saberTypeOV;
        private IObservableValue<ColorControllerSettings> _settingsOV;
        private ColorControllerSettings _settings;
        private SaberType _saberType;

        /// <summary>
        /// Starts true so the first Update publishes a transform even before any listener has
        /// fired.
        /// </summary>
        private bool _isDirty = true;

        public readonly ObservableValue<HsbTransform> HsbTransform = new(BelbeVo.HsbTransform.Identity);

        internal void Initialize(
            IObservableValue<SaberType> saberTypeOV, 
            IObservableValue<ColorControllerSettings> settingsOV
        ) {
            _saberTypeOV = saberTypeOV;
            _settingsOV = settingsOV;
            
            _saberTypeOV.AddStateListener(OnSaberTypeChanged, this);
            _settingsOV.AddStateListener(OnSettingsChanged, this);
            PluginState.LeftNotesColor.AddStateListener(OnNotesColorChanged, this);
            PluginState.RightNotesColor.AddStateListener(OnNotesColorChanged, this);
        }

        private void OnDestroy()
        {
            _saberTypeOV.RemoveStateListener(OnSaberTypeChanged);
            _settingsOV.RemoveStateListener(OnSettingsChanged);
            PluginState.LeftNotesColor.RemoveStateListener(OnNotesColorChanged);
            PluginState.RightNotesColor.RemoveStateListener(OnNotesColorChanged);
        }

        private void OnSaberTypeChanged(SaberType value, ObservableValueState state)
        {
            _saberType = value;
            _isDirty = true;
        }

        private void OnSettingsChanged(ColorControllerSettings value, ObservableValueState state)
        {
            _settings = value;
            _isDirty = true;
        }

        private void OnNotesColorChanged(Color value, ObservableValueState state)
        {
            // Note colour changes only matter in NotesColor mode; in other modes they leave the
            // published transform as it is.
            if (_settings.type != ColorTransformType.NotesColor) return;
            _isDirty = true;
        }

        private void Update()
        {
            if (!_isDirty) return;

            if (_settings.type == ColorTransformType.NotesColor)
            {
                // SaberA reads the left note colour; any other saber type reads the right one.
                var rgb = _saberType == SaberType.SaberA
                    ? PluginState.LeftNotesColor.Value
                    : PluginState.RightNotesColor.Value;
                Color.RGBToHSV(rgb, out var h, out var s, out var v);
                HsbTransform.SetValue(new HsbTransform(
                    _settings.type,
                    h,
                    s,
                    v,
                    _settings.fakeGlowMultiplier
                ), this);
                // Cleared only after publishing, so nothing is recomputed until a listener marks
                // the state dirty again.
                _isDirty = false;
            }
            else
            {
                // Hue advances with Time.time and wraps at 1; for example, hue 0.9 with a shift of
                // 0.2 per second at Time.time 1 gives (0.9 + 0.2) % 1 = 0.1.
                var h = (_settings.hue + _settings.hueShiftPerSecond * Time.time) % 1;
                // C# % keeps the sign of the dividend, so a negative shift can give -0.3; adding 1
                // maps that to 0.7, keeping the hue in [0, 1).
                if (h < 0) h++;

                HsbTransform.SetValue(new HsbTransform(
                    _settings.type,
                    h,
                    _settings.saturation,
                    _settings.value,
                    _settings.fakeGlowMultiplier
                ), this);

                // The hue keeps shifting over time, so keep updating every frame
                // while hueShiftPerSecond is not zero.
                _isDirty = _settings.hueShiftPerSecond != 0;
            }
        }
    }
}
