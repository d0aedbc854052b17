/*
 * Owns the floating world-space screen that hosts the editor view controller. Initialize builds
 * the screen, then subscribes to the editor's open state, UI scale, UI curvature and the
 * configured preview type; Dispose removes those listeners and destroys the screen. Scale and
 * curvature updates are applied only in their final state: they resize the screen and its curved
 * canvas, while a child preview root is counter-scaled so it keeps its own size. The preview type
 * picks the sort order, and the open state shows or hides the whole screen.
 */
using System;
using BeatSaberMarkupLanguage.FloatingScreen;
using HMUI;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;
using Object = UnityEngine.Object;
using Quaternion = UnityEngine.Quaternion;
using Mathf = UnityEngine.Mathf;
using Vector3 = UnityEngine.Vector3;
using Vector2 = UnityEngine.Vector2;

namespace BelbeVo.UI
{
    [UsedImplicitly]
    public class EditorScreenManager : IInitializable, IDisposable
    {
        /// <summary>
        /// Injected through the constructor; it is the content placed on the floating screen.
        /// </summary>
        private readonly EditorScreenViewController _viewController;

        private FloatingScreen _floatingScreen = null!;
        private Canvas _canvas = null!;
        private FloatingScreenHandle _handle = null!;
        private CurvedCanvasSettings _canvasSettings = null!;

        public EditorScreenManager(EditorScreenViewController viewController)
        {
            _viewController = viewController;
        }

        public Transform PreviewRoot { get; private set; } = null!;

        public void Initialize()
        {
            // Must run before the listeners are added, because the handlers use the screen,
            // canvas, handle, canvas settings and PreviewRoot, which are only assigned here.
            CreateFloatingScreen();

            EditorState.IsOpened.AddStateListener(OnPresetEditorOpenedChanged, this);

            EditorState.UIScale.AddStateListener(OnScaleChanged, this);
            EditorState.UICurvature.AddStateListener(OnCurvatureChanged, this);
            
            MainPluginConfig.Editor.PreviewType.AddStateListener(OnPreviewTypeChanged, this);
        }

        public void Dispose()
        {
            EditorState.IsOpened.RemoveStateListener(OnPresetEditorOpenedChanged);

            EditorState.UIScale.RemoveStateListener(OnScaleChanged);
            EditorState.UICurvature.RemoveStateListener(OnCurvatureChanged);

            MainPluginConfig.Editor.PreviewType.RemoveStateListener(OnPreviewTypeChanged);

            // Skips the destroy when no screen was ever created.
            if (_floatingScreen != null)
            {
                Object.Destroy(_floatingScreen.gameObject);
            }
        }

        private void CreateFloatingScreen()
        {
            UIUtils.CreateFloatingScreen(_viewController, new Vector2(176f, 90f), out _floatingScreen, out _canvas,
                out _handle);

            // Moves the drag handle 40 units below the screen's center.
            _handle.transform.localPosition = new Vector2(0f, -40f);
            
            _canvasSettings = new CurvedCanvasSettingsHelper().GetCurvedCanvasSettings(_canvas);

            // Parented without keeping its world position, so UpdateFloatingScreen can set its
            // local transform relative to the screen.
            PreviewRoot = new GameObject("AboveEditorWindowPreviewRoot").transform;
            PreviewRoot.SetParent(_floatingScreen.transform, false);
            // The position is the point 1.2 up and 1.4 forward, rotated -45 degrees around the
            // vertical axis; the screen faces along that same yaw and is tilted 25 degrees about
            // X.
            _floatingScreen.transform.SetPositionAndRotation(Quaternion.Euler(0f, -45f, 0f) * new Vector3(0f, 1.2f, 1.4f),
                Quaternion.Euler(25f, -45f, 0f));
        }

        private void OnCurvatureChanged(float value, ObservableValueState state)
        {
            // Updates in any other state are ignored, so the screen is only rebuilt for final
            // values.
            if (state != ObservableValueState.Final)
                return;

            UpdateFloatingScreen();
        }


        private void OnScaleChanged(float value, ObservableValueState state)
        {
            if (state != ObservableValueState.Final)
                return;

            UpdateFloatingScreen();
        }


        /// <summary>
        /// FullScale is the screen's local scale at UI scale 1, and FullRadius is the canvas radius
        /// at curvature 1.
        /// </summary>
        private static readonly Vector3 FullScale = new Vector3(0.014f, 0.014f, 0.014f);
        private const float FullRadius = 40f;

        private void UpdateFloatingScreen()
        {
            var scale = Mathf.Clamp(EditorState.UIScale.Value, EditorState.UIScale.MinValue, EditorState.UIScale.MaxValue);

            var curvature = Mathf.Clamp(EditorState.UICurvature.Value, EditorState.UICurvature.MinValue, EditorState.UICurvature.MaxValue);
            // Floors curvature at 0.01 so the division below stays finite: curvature 0.01 gives a
            // radius of 40 / 0.01 = 4000, an almost flat canvas, while curvature 2 gives 20.
            if (curvature < 0.01f)
                curvature = 0.01f;

            var localScale = FullScale * scale;

            float radius = FullRadius / curvature;

            _floatingScreen.transform.localScale = localScale;

            _canvasSettings.SetRadius(radius);

            // Inverting each axis cancels the screen's scale for the preview root: at UI scale 1
            // the screen scale is 0.014, so the root gets 1 / 0.014, about 71.4.
            localScale.x = 1f / localScale.x;
            localScale.y = 1f / localScale.y;
            localScale.z = 1f / localScale.z;

            PreviewRoot.localScale = localScale;
            // The x offset is multiplied by the inverse scale, so it lands at -0.42 in the screen
            // parent's units at any UI scale; the y of 42 is left in canvas units and so moves
            // with the screen's scale.
            PreviewRoot.localPosition = new Vector3(-0.42f * localScale.x, 42f, 0f);
            PreviewRoot.localRotation = Quaternion.Euler(0f, 90f, 0f);
        }

        private void OnPreviewTypeChanged( SaberPreviewType value, ObservableValueState state)
        {
            // The Swing preview puts both the canvas and the handle at order 21 and every other
            // type at 19, setting both together so they always share one order.
            int order = value == SaberPreviewType.Swing ? 21 : 19;
            _canvas.sortingOrder = order;
            _handle.SortingGroup.sortingOrder = order;
        }

        private void OnPresetEditorOpenedChanged(bool isOpened, ObservableValueState state)
        {
            _floatingScreen.gameObject.SetActive(isOpened);
        }
    }
}
