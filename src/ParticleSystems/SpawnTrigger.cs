/*
 * Turns elapsed time into a fraction of particles to spawn, either as a steady stream or as a
 * burst begun by StartBurst. GetPercentageToSpawn first resets the timing if it is flagged dirty,
 * then advances the selected mode to currentTime + deltaTime and scales the result by percentage.
 * ApplySettings and MarkDirty only set the flag; the reset itself waits for the next
 * GetPercentageToSpawn.
 */
using Newtonsoft.Json;
using UnityEngine;

namespace BelbeVo.ParticleSystems
{
    public class SpawnTrigger
    {
        [System.Serializable]
        public struct Settings
        {
            [JsonConstructor]
            public Settings(int a)
            {
                type = SpawnTriggerType.Stream;
                percentage = 1;
                period = 0.05f;
                burstSpread = 0.4f;
            }

            public SpawnTriggerType type;
            /// <summary>
            /// Final multiplier on every result; Range limits it to 0 to 1 in the inspector.
            /// </summary>
            [Range(0, 1)] public float percentage;
            public float period;
            public float burstSpread;
        }

        public static Settings DefaultSettings => new Settings
        {
            type = SpawnTriggerType.Stream,
            percentage = 1,
            period = 0.05f,
            burstSpread = 0.4f
        };

        public void ApplySettings(Settings value)
        {
            if (_settings.Equals(value)) return;
            _settings = value;
            MarkDirty();
        }

        public float GetPercentageToSpawn(float currentTime, float deltaTime)
        {
            ResetIfDirty(currentTime);
            // Any type other than Stream and Burst yields 0.
            var result = _settings.type switch
            {
                SpawnTriggerType.Stream => UpdateStream(currentTime + deltaTime),
                SpawnTriggerType.Burst => UpdateBurst(currentTime + deltaTime),
                _ => 0.0f
            };

            return result * _settings.percentage;
        }

        public void MarkDirty() => _isDirty = true;


        private void ResetIfDirty(float currentTime)
        {
            if (!_isDirty) return;
            _streamLastTime = currentTime;
            // Progress 1 ends a burst that was running when the settings changed.
            _burstProgress = 1;
            _isDirty = false;
        }

        private float UpdateStream(float currentTime)
        {
            float dTime = currentTime - _streamLastTime;
            _streamLastTime = currentTime;

            // A period of 0 or less returns 1 per call, whatever the elapsed time.
            if (_settings.period <= 0) return 1;
            // For example, a period of 0.05 and a 0.1 s step give 2; the caller scales it by
            // percentage.
            return dTime / _settings.period;
        }

        private float UpdateBurst(float currentTime)
        {
            // Returns 0 until StartBurst sets progress to 0, and again once the burst has
            // delivered its whole share.
            if (_burstProgress >= 1) return 0;

            var time = currentTime - _burstStartTime;

            float targetProgress;
            if (time >= _settings.period)
            {
                // A period of 0 or less also lands here as soon as the elapsed time is
                // non-negative, so the whole burst arrives at once.
                targetProgress = 1;
            }
            else
            {
                var progress = time / _settings.period;
                // Eases out with exponent 1/burstSpread; with period 0.05 and burstSpread 0.4,
                // halfway (0.025 s) gives 1 − 0.5^2.5 ≈ 0.82 of the burst.
                targetProgress = 1 - Mathf.Pow(1 - progress, 1 / _settings.burstSpread);
            }

            // Only the increase since the last call is returned, so the results over one burst add
            // up to 1 before scaling by percentage.
            var result = targetProgress - _burstProgress;
            _burstProgress = targetProgress;

            return result;
        }

        public void StartBurst()
        {
            _burstStartTime = Time.time;
            _burstProgress = 0;
        }

        private Settings _settings;
        private float _streamLastTime;

        /// <summary>
        /// Starts true, so the first GetPercentageToSpawn resets the stream clock to the time
        /// passed in.
        /// </summary>
        private bool _isDirty = true;

        private float _burstStartTime;
        private float _burstProgress;
    }
}
