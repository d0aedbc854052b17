/*
 * Supplies numbers called driver values for one saber and eases them toward shader vectors or
 * spawn values. The values come from saber motion, gameplay state, cut statistics and input.
 * Gameplay values and the two CutCounter instances are static and shared by every component. Each
 * component owns a SaberMotionAnalyzer, fed from its transform in Update, and an
 * InputDriversCollection, updated when SolvarenInputManager raises OnInputUpdated. GetDriverValue
 * maps a DriverValueType to one of these sources. UpdateVector4 and UpdateSpawnDriverValue
 * normalise that value through the driver settings and move toward it according to the resistance
 * settings; while the editor's driver preview is active they return the preview values instead.
 */
using System;
using System.Collections.Generic;
using ModestTree;
using BelbeVo.Rendering;
using UnityEngine;

namespace BelbeVo
{
    [RequireComponent(typeof(ZenroRexController))]
    public class DriversController : MonoBehaviour
    {
        /// <summary>
        /// Tracks three things for one saber hand: the spawn times of live notes, recent cut times
        /// for a cuts-per-second estimate, and a set of public score fields that this class only
        /// resets.
        /// </summary>
        public class CutCounter
        {
            /// <summary>
            /// Length in seconds of the window over which cuts are counted.
            /// </summary>
            private const float CpsPeriod = 0.5f;

            /// <summary>
            /// Keyed by note id; spawning an id that is already present overwrites its time.
            /// </summary>
            private readonly Dictionary<int, float> _noteTimings = new(50);
            /// <summary>
            /// Earliest tracked note time, or float.MaxValue when no notes are tracked.
            /// </summary>
            public float ClosestNoteTime = float.MaxValue;
            private readonly List<float> _cutTimings = new(50);
            
            private float _lastCutTime;
            private float _lastUpdateTime;
            private float _lastCPS;

            public float LastCutTime;
            public float LastMissTime;
            
            public int CutScore, AccScore, PreScore, PostScore;

            public void ProcessNoteSpawned(int id, float time)
            {
                _noteTimings[id] = time;
                RecalculateClosestNote();
            }

            public void ProcessNoteDespawned(int id)
            {
                // Unknown ids are ignored, so a despawn without a matching spawn leaves
                // ClosestNoteTime unchanged.
                if (!_noteTimings.ContainsKey(id)) return;
                _noteTimings.Remove(id);
                RecalculateClosestNote();
            }

            public void ResetClosestNote()
            {
                _noteTimings.Clear();
                RecalculateClosestNote();
            }

            /// <summary>
            /// Linear scan over every tracked note for the smallest time; with none tracked the
            /// result stays float.MaxValue.
            /// </summary>
            private void RecalculateClosestNote()
            {
                ClosestNoteTime = float.MaxValue;
                foreach (var time in _noteTimings.Values)
                    if (time <= ClosestNoteTime)
                        ClosestNoteTime = time;
            }
            
            public float CutsPerSecond {
                get {
                    var time = Time.time;
                    // The result is cached per Time.time, so repeated reads in the same frame
                    // neither prune the list again nor recount it.
                    if (time.Equals(_lastUpdateTime))
                        return _lastCPS;
                    float result = 0;
                    // Walks backwards so RemoveAt does not shift unvisited items; timings older
                    // than CpsPeriod are dropped and the rest are counted.
                    for (var i = _cutTimings.Count - 1; i >= 0; i--)
                        if (time - _cutTimings[i] > CpsPeriod)
                            _cutTimings.RemoveAt(i);
                        else
                            result++;
                    
                    // With no cut inside the window, falls back to the reciprocal of the time
                    // since the last cut, so the value decays instead of dropping to zero; a last
                    // cut 2 s ago gives 0.5.
                    if (_cutTimings.IsEmpty())
                        result = 1f / (time - _lastCutTime); 
                    else
                        result /= CpsPeriod;

                    _lastUpdateTime = time;
                    _lastCPS = result;
                    return result;
                }
            }

            public void ProcessCutStarted()
            {
                // Sets both fields at once: public LastCutTime feeds TimeAfterCut and is cleared
                // by ResetScore, while private _lastCutTime feeds the CPS fallback and is cleared
                // by ResetCPS.
                LastCutTime = _lastCutTime = Time.time;
                _cutTimings.Add(_lastCutTime);
            }

            public void ResetCPS()
            {
                _cutTimings.Clear();
                _lastCutTime = 0;
            }

            /// <summary>
            /// A miss clears every score field, including LastCutTime, before the miss time is
            /// stamped.
            /// </summary>
            public void ProcessMistake()
            {
                ResetScore();
                LastMissTime = Time.time;
            }

            public void ResetScore()
            {
                LastCutTime = 0;
                LastMissTime = 0;
                CutScore = 0;
                AccScore = 0;
                PreScore = 0;
                PostScore = 0;
            }
        }

        /// <summary>
        /// Gameplay values are static and shared by all sabers; ResetGameplayDrivers restores their
        /// starting values, with energy at 0.5 and the multiplier at 1.
        /// </summary>
        public static float SongTime;
        public static float ScorePercentage;
        public static int Combo;
        public static int Misses;
        public static int Multiplier;
        public static float Energy;
        
        /// <summary>
        /// One counter per hand, shared across all components; GetCutCounter returns the left one
        /// for SaberA and the right one for any other type.
        /// </summary>
        private static readonly CutCounter LeftSaberCutCounter = new ();
        private static readonly CutCounter RightSaberCutCounter = new ();
        
        public static CutCounter GetCutCounter(SaberType saberType) =>
            saberType == SaberType.SaberA ? LeftSaberCutCounter : RightSaberCutCounter;

        /// <summary>
        /// Besides the gameplay values, this clears the cut rate, scores and tracked notes of both
        /// hands.
        /// </summary>
        internal static void ResetGameplayDrivers()
        {
            SongTime = 0;
            ScorePercentage = 0;
            Combo = 0;
            Misses = 0;
            Multiplier = 1;
            Energy = 0.5f;
            LeftSaberCutCounter.ResetCPS();
            LeftSaberCutCounter.ResetScore();
            LeftSaberCutCounter.ResetClosestNote();
            RightSaberCutCounter.ResetCPS();
            RightSaberCutCounter.ResetScore();
            RightSaberCutCounter.ResetClosestNote();
        }

        private readonly SaberMotionAnalyzer _saberMotionAnalyzer = new();
        private readonly InputDriversCollection _inputDriversCollection = new();
        
        private ZenroRexController _saberController;
        private SaberType _saberType;
        private Transform _transform;

        /// <summary>
        /// Saber-specific cases read this component's analyzer, input trackers or saber type;
        /// gameplay cases read the shared statics; unlisted types return 0.
        /// </summary>
        public float GetDriverValue(DriverValueType valueType) {
            switch (valueType) {
                case DriverValueType.TimeDependence: return _saberMotionAnalyzer.TimeDependence;
                case DriverValueType.AngularVelocity: return _saberMotionAnalyzer.AngularVelocity;
                case DriverValueType.SwingsPerSecond: return _saberMotionAnalyzer.SwingsPerSecond;
                case DriverValueType.TipVelocity: return _saberMotionAnalyzer.TipVelocity;
                case DriverValueType.TipAcceleration: return _saberMotionAnalyzer.TipAcceleration;
                case DriverValueType.ScorePercentage: return ScorePercentage;
                case DriverValueType.Combo: return Combo;
                case DriverValueType.Misses: return Misses;
                case DriverValueType.Energy: return Energy;
                case DriverValueType.Multiplier: return Multiplier;
                // With no cut since the last reset, LastCutTime is 0, so this equals Time.time.
                case DriverValueType.TimeAfterCut: return Time.time - GetCutCounter(_saberType).LastCutTime;
                case DriverValueType.TimeAfterMiss: return Time.time - GetCutCounter(_saberType).LastMissTime;
                case DriverValueType.CutsPerSecond: return GetCutCounter(_saberType).CutsPerSecond;
                case DriverValueType.CutScore: return GetCutCounter(_saberType).CutScore;
                case DriverValueType.CutAccScore: return GetCutCounter(_saberType).AccScore;
                case DriverValueType.CutPreScore: return GetCutCounter(_saberType).PreScore;
                case DriverValueType.CutPostScore: return GetCutCounter(_saberType).PostScore;
                case DriverValueType.PositionX: return _saberMotionAnalyzer.HiltPosition.x;
                case DriverValueType.PositionY: return _saberMotionAnalyzer.HiltPosition.y;
                case DriverValueType.PositionZ: return _saberMotionAnalyzer.HiltPosition.z;
                case DriverValueType.DirectionX: return _saberMotionAnalyzer.SaberDirection.x;
                case DriverValueType.DirectionY: return _saberMotionAnalyzer.SaberDirection.y;
                case DriverValueType.DirectionZ: return _saberMotionAnalyzer.SaberDirection.z;
                // Encodes the hand as 0 for SaberA and 1 for any other type.
                case DriverValueType.SaberType: return _saberType == SaberType.SaberA ? 0 : 1;
                case DriverValueType.TimeLoop: return Time.time;
                case DriverValueType.TipTravelLoop: return _saberMotionAnalyzer.TotalTipTravel;
                case DriverValueType.InputDriverA: return _inputDriversCollection.A.Value;
                case DriverValueType.InputDriverB: return _inputDriversCollection.B.Value;
                case DriverValueType.InputDriverC: return _inputDriversCollection.C.Value;
                case DriverValueType.InputDriverD: return _inputDriversCollection.D.Value;
                case DriverValueType.InputDriverE: return _inputDriversCollection.E.Value;
                case DriverValueType.InputDriverF: return _inputDriversCollection.F.Value;
                case DriverValueType.SwingStartAngle: return _saberMotionAnalyzer.SwingStartAngle;
                // Goes negative once SongTime passes the closest tracked note; with no tracked
                // notes it is close to float.MaxValue.
                case DriverValueType.TimeBeforeCut: return GetCutCounter(_saberType).ClosestNoteTime - SongTime;
                // Negated for SaberA, so the same bend reads with opposite sign on the two hands.
                case DriverValueType.SwingCurve: return _saberType == SaberType.SaberA ? -_saberMotionAnalyzer.SwingCurve : _saberMotionAnalyzer.SwingCurve;
                case DriverValueType.SwingAngle: return _saberMotionAnalyzer.SwingAngle;
                default: return 0;
            }
        }

        /// <summary>
        /// Unclamped values are wrapped modulo this bound after mapping, so the two loop drivers
        /// repeat instead of growing without limit.
        /// </summary>
        private const float UnclampedValueLimit = 200000f;

        public void UpdateVector4(ref Vector4 vector, DriverSettings[] settingsArray, float deltaTime)
        {

            if (EditorState.DriversPreviewActive.Value)
            {
                vector = EditorState.GetDriversAsVector4();
                return;
            }
            
            // At most four components are written; with fewer settings, the remaining components
            // keep their previous values.
            for (var i = 0; i < 4; i++)
            {
                if (settingsArray.Length <= i) break;
                var driver = settingsArray[i];
                var value = GetDriverValue(driver.valueType);
                if (ShouldClamp(driver.valueType))
                {
                    value = driver.mappings.GetNormalizedValueClamped(value);
                }
                else
                {
                    value = driver.mappings.GetNormalizedValueUnclamped(value);
                    // For example, a mapped value of 200005 becomes 5; a negative value keeps its
                    // sign under %.
                    value %= UnclampedValueLimit;
                }

                // Rising and falling use separate resistances, so a value can, for example, rise
                // quickly and fall slowly.
                var resistance = vector[i] < value ? driver.increaseResistance : driver.decreaseResistance;
                // A resistance of zero or less snaps to the target; otherwise the factor is 10 /
                // resistance * deltaTime, so resistance 1 at 0.01 s moves 10% of the remaining gap
                // per frame, and Mathf.Lerp clamps the factor at 1 so it never overshoots.
                vector[i] = resistance > 0 ? Mathf.Lerp(vector[i], value, 10 / resistance * deltaTime) : value;
            }
        }
        
        /// <summary>
        /// Same preview, normalisation and smoothing steps as UpdateVector4, but for a single value
        /// whose normalisation methods sit on the settings themselves.
        /// </summary>
        public void UpdateSpawnDriverValue(ref float value, SpawnDriverSettings driver, float deltaTime)
        {
            if (EditorState.DriversPreviewActive.Value)
            {
                value = EditorState.SpawnDriverContext.Value;
                return;
            }
            
            var driverValue = GetDriverValue(driver.valueType);
            driverValue = ShouldClamp(driver.valueType) ? 
                driver.GetNormalizedValueClamped(driverValue) : 
                driver.GetNormalizedValueUnclamped(driverValue);
            var resistance = value < driverValue ? driver.increaseResistance : driver.decreaseResistance;
            value = resistance > 0 ? Mathf.Lerp(value, driverValue, 10 / resistance * deltaTime) : driverValue;
        }

        /// <summary>
        /// Only the two loop drivers go unclamped, because time and accumulated tip travel keep
        /// increasing; every other type is clamped by its mapping.
        /// </summary>
        private static bool ShouldClamp(DriverValueType valueType)
        {
            switch (valueType)
            {
                case DriverValueType.TimeLoop:
                case DriverValueType.TipTravelLoop:
                    return false;
            }

            return true;
        }
        
        /// <summary>
        /// ZenroRexController is guaranteed on the same object by RequireComponent.
        /// </summary>
        private void Awake()
        {
            _transform = GetComponent<Transform>();
            _saberController = GetComponent<ZenroRexController>();
            


            _saberController.Type.AddStateListener(OnSaberTypeChanged, this);
            _saberController.GlobalConfig.InputDrivers.AddStateListener(OnInputDriversConfigChanged, this);

            // Static event; the matching unsubscribe in OnDestroy stops it from calling into
            // destroyed components.
            SolvarenInputManager.OnInputUpdated += OnInputUpdated;
        }

        private void OnDestroy()
        {
            _saberController.Type.RemoveStateListener(OnSaberTypeChanged);
            _saberController.GlobalConfig.InputDrivers.RemoveStateListener(OnInputDriversConfigChanged);
            
            SolvarenInputManager.OnInputUpdated -= OnInputUpdated;
        }

        private void OnInputDriversConfigChanged(InputDriversConfig value, ObservableValueState state)
        {
            _inputDriversCollection.ApplySettings(value);
        }

        private void OnSaberTypeChanged(SaberType value, ObservableValueState state)
        {
            _saberType = value;
        }

        /// <summary>
        /// Samples motion once per frame, using the transform's forward axis as the saber
        /// direction.
        /// </summary>
        public void Update()
        {
            _saberMotionAnalyzer.Update(_transform.position, _transform.forward, Time.time);
        }

        private void OnInputUpdated()
        {
            _inputDriversCollection.UpdateValues(_saberType);
        }
    }
}
