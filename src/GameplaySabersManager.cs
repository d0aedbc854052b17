/*
 * Sets the scene type to Gameplay and creates one ZenroRexController for each hand, built from the
 * game's saber transform, the global config and that hand's preset groups. Each note cut is
 * forwarded to the controller for the saber that made it. Dispose sets the scene type back to Menu
 * and unsubscribes from cut events.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

namespace BelbeVo
{
    /// <summary>
    /// Manages the lifetime of <see cref="LeftSaber"/> and <see cref="RightSaber"/> in the gameplay scene.
    /// </summary>
    [UsedImplicitly]
    internal class GameplaySabersManager : IInitializable, IDisposable
    {
        [Inject]
        [UsedImplicitly]
        private SaberManager _saberManager = default!;

        [Inject]
        [UsedImplicitly]
        private BeatmapObjectManager _beatmapObjectManager = default!;

        /// <summary>
        /// Both are null until InstantiateSabers runs.
        /// </summary>
        public ZenroRexController? LeftSaber { get; private set; }
        public ZenroRexController? RightSaber { get; private set; }
        /// <summary>
        /// Set only after both controllers have been created.
        /// </summary>
        public bool IsReady { get; private set; }

        #region Lifecycle

        public void Initialize()
        {
            PluginState.SceneTypeOV.SetValue(SceneType.Gameplay, this);

            InstantiateSabers();

            // The subscription comes after InstantiateSabers, so the cut handler cannot run before
            // LeftSaber and RightSaber are assigned.
            _beatmapObjectManager.noteWasCutEvent += OnNoteWasCut;
        }

        public void Dispose()
        {
            PluginState.SceneTypeOV.SetValue(SceneType.Menu, this);

            _beatmapObjectManager.noteWasCutEvent -= OnNoteWasCut;
        }

        /// <summary>
        /// Saber types other than SaberA and SaberB fall through without any action.
        /// </summary>
        private void OnNoteWasCut(NoteController noteController, in NoteCutInfo noteCutInfo)
        {
            switch (noteCutInfo.saberType)
            {
                case SaberType.SaberA:
                    LeftSaber!.NotifyNoteWasCut();
                    return;

                case SaberType.SaberB:
                    RightSaber!.NotifyNoteWasCut();
                    return;
            }
        }

        #endregion

        #region Initialization

        private void InstantiateSabers()
        {
            LeftSaber = ZenroRexController.Instantiate(
                _saberManager.leftSaber.transform,
                MainPluginConfig.Global,
                MainPluginConfig.LeftHandConfig.PresetGroups,
                SaberType.SaberA,
                false
            );

            RightSaber = ZenroRexController.Instantiate(
                _saberManager.rightSaber.transform,
                MainPluginConfig.Global,
                MainPluginConfig.RightHandConfig.PresetGroups,
                SaberType.SaberB,
                false
            );

            IsReady = true;
        }

        #endregion
    }
}
