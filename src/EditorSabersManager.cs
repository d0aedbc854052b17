/*
 * Places and shows the one editor preview saber according to editor state and the configured
 * preview type. Start builds the preview objects first and then subscribes to observable editor
 * and config values; OnDestroy removes the same listeners. Placement-related handlers only record
 * the new value and raise a dirty flag, and Update applies all pending changes at most once per
 * frame by retyping, re-parenting and toggling the saber. The swing-speed, bubble-colour and
 * fake-cut handlers act on the preview objects directly, so those objects must already exist when
 * the listeners are added.
 */
using JetBrains.Annotations;
using BelbeVo.UI;
using UnityEngine;
using UnityEngine.Rendering;
using Zenject;

namespace BelbeVo {
    [UsedImplicitly]
    internal class EditorSabersManager : MonoBehaviour {

        [Inject, UsedImplicitly]
        private MenuPlayerController _menuPlayerController;

        [Inject, UsedImplicitly]
        private PreviewScreenManager _previewScreenManager;
        [Inject, UsedImplicitly]
        private EditorScreenManager _editorScreenManager;

        /// <summary>
        /// Starts true so the first Update applies placement even if no listener has fired yet.
        /// </summary>
        private bool _saberDirty = true;
        private bool _editorActive;
        private SaberPreviewType _previewType;
        private SaberType _saberType;

        private Transform _leftControllerRoot;
        private Transform _rightControllerRoot;
        /// <summary>
        /// Read through the preview controller each time, so it is only usable after
        /// InitializeObjects has created that controller.
        /// </summary>
        private Transform SwingRoot => _saberPreviewController.saberRoot;
        private Transform AbovePreviewWindowRoot => _previewScreenManager.SimplePreviewRoot;
        private Transform AboveEditorWindowRoot => _editorScreenManager.PreviewRoot;

        private SaberPreviewController _saberPreviewController;
        private ZenroRexController _saberController;

        public void Start() {
            InitializeObjects();

            // Registered after InitializeObjects because several handlers dereference
            // _saberPreviewController and _saberController.
            EditorState.IsOpened.AddStateListener(OnIsOpenedChanged, this);
            MainPluginConfig.Editor.PreviewType.AddStateListener(OnPreviewTypeChanged, this);

            EditorState.SwingsPerSecond.AddStateListener(OnSPSChanged, this);
            EditorState.BubbleColor.AddStateListener(OnBubbleColorChanged, this);
            EditorState.PreviewSaberType.AddStateListener(OnSaberTypeChanged, this);
            // A plain event rather than an observable, so OnDestroy has to detach exactly this
            // handler.
            EditorState.FakeCutEvent += OnFakeCut;
        }

        public void OnDestroy() {
            EditorState.IsOpened.RemoveStateListener(OnIsOpenedChanged);
            MainPluginConfig.Editor.PreviewType.RemoveStateListener(OnPreviewTypeChanged);

            EditorState.SwingsPerSecond.RemoveStateListener(OnSPSChanged);
            EditorState.BubbleColor.RemoveStateListener(OnBubbleColorChanged);
            EditorState.PreviewSaberType.RemoveStateListener(OnSaberTypeChanged);
            EditorState.FakeCutEvent -= OnFakeCut;
        }

        private void Update() {
            UpdateSaberIfDirty();
        }

        private void OnFakeCut() {
            // Fake cuts come from the swinging preview; they reach the saber only while the Swing
            // preview is selected.
            if (_previewType != SaberPreviewType.Swing) {
                return;
            }

            _saberController.NotifyNoteWasCut();
        }

        private void OnSPSChanged(float value, ObservableValueState state) {
            _saberPreviewController.swingsPerSecond = value;
        }

        private void OnBubbleColorChanged(Color value, ObservableValueState state) {
            _saberPreviewController.SetBubbleColor(value);
        }

        private void OnIsOpenedChanged(bool value, ObservableValueState state) {
            _editorActive = value;
            MarkSaberDirty();
        }

        private void OnPreviewTypeChanged(SaberPreviewType value, ObservableValueState state) {
            _previewType = value;
            // Hand previews force the saber type to match the hand, with SaberA for the left hand
            // and SaberB for the right. Other preview types keep whatever type was chosen before.
            switch (value) {
                case SaberPreviewType.LeftHand: EditorState.PreviewSaberType.SetValue(SaberType.SaberA, null); break;
                case SaberPreviewType.RightHand: EditorState.PreviewSaberType.SetValue(SaberType.SaberB, null); break;
            }
            MarkSaberDirty();
        }

        private void OnSaberTypeChanged(SaberType value, ObservableValueState state) {
            _saberType = value;
            MarkSaberDirty();
        }

        private void MarkSaberDirty() {
            _saberDirty = true;
        }

        /// <summary>
        /// Clears the flag before applying, then derives visibility and parent from the most
        /// recently recorded values, so several changes in one frame cost one re-parent.
        /// </summary>
        private void UpdateSaberIfDirty() {
            if (!_saberDirty) {
                return;
            }
            _saberDirty = false;

            // For example, an open editor with LeftHand gives true, while a closed editor with
            // Swing gives false.
            bool isActive = _editorActive && _previewType != SaberPreviewType.Disabled;

            // Any type not listed, including Swing and Disabled, falls back to the swinging root.
            Transform parent = _previewType switch {
                SaberPreviewType.AbovePreviewWindow => AbovePreviewWindowRoot,
                SaberPreviewType.AboveEditorWindow => AboveEditorWindowRoot,
                SaberPreviewType.LeftHand => _leftControllerRoot,
                SaberPreviewType.RightHand => _rightControllerRoot,
                _ => SwingRoot
            };

            _saberController.Type.SetValue(_saberType, this);
            // With worldPositionStays false the saber keeps its local pose, so it snaps onto the
            // new anchor instead of keeping its old world position.
            _saberController.transform.SetParent(parent, false);
            _saberController.gameObject.SetActive(isActive);

            // This depends only on the preview type, not on _editorActive.
            _saberPreviewController.gameObject.SetActive(_previewType == SaberPreviewType.Swing);
        }

        private void InitializeObjects() {
            _leftControllerRoot = GetMenuSaberRoot(_menuPlayerController.leftController.transform);
            _rightControllerRoot = GetMenuSaberRoot(_menuPlayerController.rightController.transform);
            _saberPreviewController = Instantiate(BundleLoader.Objects.saberPreviewController, _previewScreenManager.PreviewBubbleRoot, false);
            // Created under SwingRoot as SaberA with the editor flag set; the first dirty Update
            // immediately retypes and re-parents it.
            _saberController = ZenroRexController.Instantiate(SwingRoot, MainPluginConfig.Global, EditorState.FullConfig, SaberType.SaberA, true);
        }

        /// <summary>
        /// Uses the controller's "MenuHandle" child as the anchor when it exists, and otherwise the
        /// controller transform itself.
        /// </summary>
        private static Transform GetMenuSaberRoot(Transform vrControllerTransform) {
            Transform handle = vrControllerTransform.Find("MenuHandle");
            return handle == null
                ? vrControllerTransform
                : handle;
        }
    }
}
