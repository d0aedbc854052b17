/*
 * Builds the floating preview screen once, at initialization, and places two child anchors on it
 * for saber previews. It then follows three state values. The editor's open flag shows or hides
 * the whole screen, the preview type sets the canvas sorting order, and the drivers-preview flag
 * hides the drag handle. Dispose removes the listeners before destroying the screen.
 */
using System;
using BeatSaberMarkupLanguage.FloatingScreen;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

namespace BelbeVo.UI
{
    [UsedImplicitly]
    public class PreviewScreenManager : IInitializable, IDisposable
    {
        public Transform PreviewBubbleRoot { get; private set; } = null!;
        public Transform SimplePreviewRoot { get; private set; } = null!;

        private readonly PreviewScreenViewController _viewController;

        private FloatingScreen _floatingScreen = null!;
        private Canvas _canvas = null!;
        private FloatingScreenHandle _handle = null!;

        public PreviewScreenManager(PreviewScreenViewController viewController)
        {
            _viewController = viewController;
        }

        public void Initialize()
        {
            CreateFloatingScreen();
            
            // Listeners are added only after CreateFloatingScreen, because every handler
            // dereferences _floatingScreen, _canvas or _handle.
            EditorState.IsOpened
                .AddStateListener(OnPresetEditorOpenedChanged, this);
            MainPluginConfig.Editor.PreviewType
                .AddStateListener(OnPreviewTypeChanged, this);
            EditorState.DriversPreviewActive
                .AddStateListener(OnDriversPreviewActiveChanged, this);
        }

        public void Dispose()
        {
            EditorState.IsOpened
                .RemoveStateListener(OnPresetEditorOpenedChanged);
            MainPluginConfig.Editor.PreviewType
                .RemoveStateListener(OnPreviewTypeChanged);
            EditorState.DriversPreviewActive
                .RemoveStateListener(OnDriversPreviewActiveChanged);
            
            if (_floatingScreen != null)
            {
                UnityEngine.Object.Destroy(_floatingScreen.gameObject);
            }
        }

        private void CreateFloatingScreen()
        {
            UIUtils.CreateFloatingScreen(_viewController,
                new Vector2(80f, 60f), out _floatingScreen, out _canvas, out _handle);
            
            _handle.transform.localPosition = new Vector3(0f, -16f, 0.1f);
            
            Transform floatingScreenTransform = _floatingScreen.transform;
            Vector3 localScale = floatingScreenTransform.localScale;
            // Shrinks the screen to 0.7 of its scale. The inverse computed next is given to the
            // anchors, cancelling the screen's scale for their contents. For example, a scale of 1
            // becomes 0.7, and the anchors get about 1.43.
            localScale *= 0.7f;
            floatingScreenTransform.localScale = localScale;
            localScale.x = 1f / localScale.x;
            localScale.y = 1f / localScale.y;
            localScale.z = 1f / localScale.z;

            PreviewBubbleRoot = new GameObject("SwingPreviewRoot").transform;
            PreviewBubbleRoot.SetParent(floatingScreenTransform, false);
            PreviewBubbleRoot.localScale = localScale;
            PreviewBubbleRoot.localPosition = new Vector3(0f, 70f, 0f);
            PreviewBubbleRoot.localRotation = Quaternion.Euler(0f, -90f, 45f);
            
            SimplePreviewRoot = new GameObject("AbovePreviewWindowPreviewRoot").transform;
            SimplePreviewRoot.SetParent(floatingScreenTransform, false);
            SimplePreviewRoot.localScale = localScale;
            // The x offset is multiplied by the inverted scale, so with a screen scale of 0.7 it
            // becomes -0.42 × 1.43 ≈ -0.6 local units.
            SimplePreviewRoot.localPosition = new Vector3(-0.42f * localScale.x, 20f, 0f);
            SimplePreviewRoot.localRotation = Quaternion.Euler(0f, 90f, 0f);
            
            // The offset is turned 45 degrees about the vertical axis: (0, 0.8, 1.4) becomes about
            // (0.99, 0.8, 0.99).
            floatingScreenTransform.SetPositionAndRotation(
                Quaternion.Euler(0f, 45, 0) * new Vector3(0f, 0.8f, 1.4f),
                Quaternion.Euler(45, 45, 0f));
        }

        private void OnPresetEditorOpenedChanged(bool isOpened, ObservableValueState state)
        {
            _floatingScreen.gameObject.SetActive(isOpened);
        }

        private void OnPreviewTypeChanged(SaberPreviewType value, ObservableValueState state)
        {
            // Swing sorts the canvas and the handle at 21, and every other type at 19.
            var sortingOrder = value == SaberPreviewType.Swing ? 21 : 19;
            _canvas.sortingOrder = sortingOrder;
            _handle.SortingGroup.sortingOrder = sortingOrder;
        }

        private void OnDriversPreviewActiveChanged(bool value, ObservableValueState state)
        {
            // The drag handle is hidden for as long as the drivers preview is active.
            _handle.gameObject.SetActive(!value);
        }
    }
}
