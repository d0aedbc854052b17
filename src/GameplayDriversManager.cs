/*
 * Feeds gameplay events into the static DriversController. Initialize subscribes only to the
 * injected sources that are present, and Dispose resets the gameplay drivers and then unsubscribes
 * from them. Tick copies the song time every frame. Note events go to a per-saber CutCounter
 * chosen by note color, or by the cutting saber for cuts, with notes identified by their
 * NoteController hash code. Bad cuts and misses count as mistakes, and the scoring events fill in
 * the parts of each cut's score.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

namespace BelbeVo
{
    /// <summary>
    /// Manages relationship between the game events and <see cref="DriversController"/>.
    /// </summary>
    [UsedImplicitly]
    internal class GameplayDriversManager : IInitializable, IDisposable, ITickable
    {
        #region Lifecycle

        /// <summary>
        /// Every source is optional, so each one is null-checked before its events are touched.
        /// </summary>
        [InjectOptional]
        [UsedImplicitly]
        private BeatmapObjectManager _beatmapObjectManager = default!;

        [InjectOptional]
        [UsedImplicitly]
        private IScoreController _scoreController = default!;

        [InjectOptional]
        [UsedImplicitly]
        private IComboController _comboController = default!;

        [InjectOptional]
        [UsedImplicitly]
        private IGameEnergyCounter _gameEnergyCounter = default!;

        [InjectOptional]
        [UsedImplicitly]
        private IAudioTimeSource _syncController = default!;

        public void Initialize()
        {
            if (_beatmapObjectManager != null)
            {
                _beatmapObjectManager.noteWasSpawnedEvent += OnNoteWasSpawned;
                _beatmapObjectManager.noteWasDespawnedEvent += OnNoteWasDespawned;
                _beatmapObjectManager.noteWasCutEvent += OnNoteWasCut;
                _beatmapObjectManager.noteWasMissedEvent += OnNoteWasMissed;
            }

            if (_scoreController != null)
            {
                _scoreController.scoreDidChangeEvent += OnScoreDidChange;
                _scoreController.scoringForNoteStartedEvent += OnScoringForNoteStarted;
                _scoreController.scoringForNoteFinishedEvent += OnScoringForNoteFinished;
                _scoreController.multiplierDidChangeEvent += OnMultiplierDidChange;
            }

            if (_comboController != null)
                _comboController.comboDidChangeEvent += OnComboDidChange;

            if (_gameEnergyCounter != null)
                _gameEnergyCounter.gameEnergyDidChangeEvent += OnGameEnergyDidChange;
        }

        public void Dispose()
        {
            // The drivers are reset before unsubscribing, so values from the finished level do not
            // remain in DriversController.
            DriversController.ResetGameplayDrivers();

            if (_beatmapObjectManager != null)
            {
                _beatmapObjectManager.noteWasSpawnedEvent -= OnNoteWasSpawned;
                _beatmapObjectManager.noteWasDespawnedEvent -= OnNoteWasDespawned;
                _beatmapObjectManager.noteWasCutEvent -= OnNoteWasCut;
                _beatmapObjectManager.noteWasMissedEvent -= OnNoteWasMissed;
            }

            if (_scoreController != null)
            {
                _scoreController.scoreDidChangeEvent -= OnScoreDidChange;
                _scoreController.scoringForNoteStartedEvent -= OnScoringForNoteStarted;
                _scoreController.scoringForNoteFinishedEvent -= OnScoringForNoteFinished;
                _scoreController.multiplierDidChangeEvent -= OnMultiplierDidChange;
            }

            if (_comboController != null)
                _comboController.comboDidChangeEvent -= OnComboDidChange;

            if (_gameEnergyCounter != null)
                _gameEnergyCounter.gameEnergyDidChangeEvent -= OnGameEnergyDidChange;
        }

        public void Tick()
        {
            // Falls back to 0 when no audio time source was injected.
            DriversController.SongTime = _syncController?.songTime ?? 0;
        }

        #endregion

        #region Event handlers - Note

        /// <summary>
        /// Notes with ColorType.None and unknown color types are ignored. ColorA goes to the SaberA
        /// counter and ColorB to the SaberB counter, along with the note's time.
        /// </summary>
        private static void OnNoteWasSpawned(NoteController noteController)
        {
            switch (noteController.noteData.colorType)
            {
                case ColorType.None:
                {
                    // ignored
                    return;
                }

                case ColorType.ColorA:
                {
                    DriversController.GetCutCounter(SaberType.SaberA)
                                     .ProcessNoteSpawned(noteController.GetHashCode(), noteController.noteData.time);
                    break;
                }

                case ColorType.ColorB:
                {
                    DriversController.GetCutCounter(SaberType.SaberB)
                                     .ProcessNoteSpawned(noteController.GetHashCode(), noteController.noteData.time);

                    break;
                }

                default:
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Uses the same color-to-saber mapping and hash-code key as the spawn handler, so a
        /// despawn matches the entry recorded when the note spawned.
        /// </summary>
        private static void OnNoteWasDespawned(NoteController noteController)
        {
            switch (noteController.noteData.colorType)
            {
                case ColorType.None:
                {
                    // ignored
                    return;
                }

                case ColorType.ColorA:
                {
                    DriversController.GetCutCounter(SaberType.SaberA)
                                     .ProcessNoteDespawned(noteController.GetHashCode());

                    break;
                }

                case ColorType.ColorB:
                {
                    DriversController.GetCutCounter(SaberType.SaberB)
                                     .ProcessNoteDespawned(noteController.GetHashCode());

                    break;
                }

                default:
                {
                    return;
                }
            }
        }

        /// <summary>
        /// The cast to float avoids integer division. For example, 920 out of an immediate maximum
        /// of 1000 gives 92.
        /// </summary>
        private void OnScoreDidChange(int multipliedScore, int modifiedScore)
        {
            DriversController.ScorePercentage = (float)multipliedScore / _scoreController.immediateMaxPossibleMultipliedScore * 100;
        }

        private static void OnGameEnergyDidChange(float energy)
        {
            DriversController.Energy = energy;
        }

        private static void OnComboDidChange(int combo)
        {
            DriversController.Combo = combo;
        }

        private static void OnMultiplierDidChange(int multiplier, float progress)
        {
            DriversController.Multiplier = multiplier;
        }

        #endregion

        #region Event handlers - Cuts

        /// <summary>
        /// The counter is chosen by the saber that made the cut, not by the note's color. A cut
        /// whose allIsOK is false counts as a mistake and skips ProcessCutStarted.
        /// </summary>
        private static void OnNoteWasCut(NoteController noteController, in NoteCutInfo noteCutInfo)
        {
            var counter = DriversController.GetCutCounter(noteCutInfo.saberType);

            if (!noteCutInfo.allIsOK)
            {
                HandleMistake(counter);
                return;
            }

            counter.ProcessCutStarted();
        }

        /// <summary>
        /// A missed note has no cutting saber, so the counter is chosen from the note's color
        /// instead, and None or unknown colors are ignored.
        /// </summary>
        private static void OnNoteWasMissed(NoteController noteController)
        {
            DriversController.CutCounter counter;

            switch (noteController.noteData.colorType)
            {
                case ColorType.None:
                {
                    // ignored
                    return;
                }

                case ColorType.ColorA:
                {
                    counter = DriversController.GetCutCounter(SaberType.SaberA);
                    break;
                }

                case ColorType.ColorB:
                {
                    counter = DriversController.GetCutCounter(SaberType.SaberB);
                    break;
                }

                default:
                {
                    return;
                }
            }

            HandleMistake(counter);
        }

        /// <summary>
        /// Increments the global miss count and also records the mistake on the per-saber counter.
        /// </summary>
        private static void HandleMistake(DriversController.CutCounter counter)
        {
            DriversController.Misses++;
            counter.ProcessMistake();
        }

        /// <summary>
        /// Only good cuts carry a cut score buffer. The accuracy and pre-cut parts are set as
        /// scoring starts, and the final cut score and post-cut part arrive when scoring finishes.
        /// </summary>
        private static void OnScoringForNoteStarted(ScoringElement scoringElement)
        {
            if (scoringElement is not GoodCutScoringElement cutScore)
                return;

            var buffer = cutScore.cutScoreBuffer;
            var counter = DriversController.GetCutCounter(buffer.noteCutInfo.saberType);

            counter.AccScore = buffer.centerDistanceCutScore;
            counter.PreScore = buffer.beforeCutScore;
        }

        /// <summary>
        /// Sets all four parts from the finished buffer, overwriting the earlier accuracy and
        /// pre-cut values with the final ones.
        /// </summary>
        private static void OnScoringForNoteFinished(ScoringElement scoringElement)
        {
            if (scoringElement is not GoodCutScoringElement cutScore)
                return;

            var buffer = cutScore.cutScoreBuffer;
            var counter = DriversController.GetCutCounter(buffer.noteCutInfo.saberType);

            counter.CutScore = buffer.cutScore;
            counter.AccScore = buffer.centerDistanceCutScore;
            counter.PreScore = buffer.beforeCutScore;
            counter.PostScore = buffer.afterCutScore;
        }

        #endregion
    }
}
