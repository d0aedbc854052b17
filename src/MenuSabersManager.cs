/*
 * Creates one BelbeVo blade per hand for the menu and decides where it sits and whether it shows.
 * Both blades start under floating preview roots. Four observed values feed UpdateVisibility,
 * which moves both blades onto the controllers or onto the preview roots and shows or hides them
 * together. The result is published as MenuSabersInHands, which MenuHandlesManager reads to hide
 * the stock handles.
 */
using JetBrains.Annotations;
using SiraUtil.Zenject;
using UnityEngine;
using Zenject;

namespace BelbeVo;

[UsedImplicitly]
internal class MenuSabersManager : MonoBehaviour
{
    [UsedImplicitly, Inject]
    private MenuPlayerController _menuPlayerController = null!;

    private bool _sabersPanelVisible;
    private bool _editorVisible;
    /// <summary>
    /// True only when the in-menu option is on and PluginState.InFPFC was false at the moment that
    /// option last changed.
    /// </summary>
    private bool _inHands;
    private bool _enabled;

    private Transform _leftControllerRoot = null!;
    private Transform _rightControllerRoot = null!;
    private Transform _leftPanelRoot = null!;
    private Transform _rightPanelRoot = null!;

    private ZenroRexController _leftSaber = null!;
    private ZenroRexController _rightSaber = null!;

    public void Start()
    {
        InstantiateSabers();

        PluginConfig.Instance.EnabledOV.AddStateListener(OnEnabledChanged, this);
        PluginConfig.Instance.InMenuOV.AddStateListener(OnInMenuChanged, this);
        PluginState.SabersPanelActive.AddStateListener(OnSabersPanelVisibleChanged, this);
        EditorState.IsOpened.AddStateListener(OnPresetEditorStateChanged, this);
    }

    public void OnDestroy()
    {
        PluginConfig.Instance.EnabledOV.RemoveStateListener(OnEnabledChanged);
        PluginConfig.Instance.InMenuOV.RemoveStateListener(OnInMenuChanged);
        PluginState.SabersPanelActive.RemoveStateListener(OnSabersPanelVisibleChanged);
        EditorState.IsOpened.RemoveStateListener(OnPresetEditorStateChanged);
    }

    private void OnEnabledChanged(bool value, ObservableValueState state)
    {
        _enabled = value;
        UpdateVisibility();
    }

    private void OnInMenuChanged(bool value, ObservableValueState state)
    {
        // InFPFC is only read here, not observed, so a change to it alone does not move the
        // blades.
        _inHands = value && !PluginState.InFPFC.Value;
        UpdateVisibility();
    }

    private void OnSabersPanelVisibleChanged(bool value, ObservableValueState state)
    {
        _sabersPanelVisible = value;
        UpdateVisibility();
    }

    private void OnPresetEditorStateChanged(bool value, ObservableValueState state)
    {
        _editorVisible = value;
        UpdateVisibility();
    }

    /// <summary>
    /// visible starts from the enabled flag and is only narrowed. For example, enabled, in hands
    /// and editor closed gives true on the controllers; enabled, not in hands and panel hidden
    /// gives false.
    /// </summary>
    private void UpdateVisibility()
    {
        var visible = _enabled;

        if (_inHands)
        {
            visible &= !_editorVisible;

            // With worldPositionStays false the blade keeps its local pose, so it takes up the
            // same offset from its new parent.
            _leftSaber.transform.SetParent(_leftControllerRoot, false);
            _rightSaber.transform.SetParent(_rightControllerRoot, false);
        }
        else
        {
            visible &= !_editorVisible && _sabersPanelVisible;

            _leftSaber.transform.SetParent(_leftPanelRoot, false);
            _rightSaber.transform.SetParent(_rightPanelRoot, false);
        }

        _leftSaber.gameObject.SetActive(visible);
        _rightSaber.gameObject.SetActive(visible);
        // Reported as in hands only when the blades are actually shown there.
        PluginState.MenuSabersInHands.SetValue(_inHands && visible, this);
    }

    private void InstantiateSabers()
    {
        // Prefers the MenuHandle child so the blade takes the handle's pose, and falls back to the
        // controller itself.
        _leftControllerRoot = GetMenuSaberRoot(_menuPlayerController.leftController.transform);
        _rightControllerRoot = GetMenuSaberRoot(_menuPlayerController.rightController.transform);

        _leftPanelRoot = new GameObject("BelbeVo.LeftSaberPreview").transform;
        SetupPreviewRoot(_leftPanelRoot, -74.2f);

        _rightPanelRoot = new GameObject("BelbeVo.RightSaberPreview").transform;
        SetupPreviewRoot(_rightPanelRoot, -38f);

        // Blades start under the preview roots; the first UpdateVisibility call reparents and
        // activates them as the flags require.
        _leftSaber = ZenroRexController.Instantiate(
            _leftPanelRoot,
            MainPluginConfig.Global,
            MainPluginConfig.LeftHandConfig.PresetGroups,
            SaberType.SaberA,
            false);

        _rightSaber = ZenroRexController.Instantiate(
            _rightPanelRoot,
            MainPluginConfig.Global,
            MainPluginConfig.RightHandConfig.PresetGroups,
            SaberType.SaberB,
            false);
    }

    private static Transform GetMenuSaberRoot(Transform vrControllerTransform)
    {
        var menuHandle = vrControllerTransform.Find("MenuHandle");

        if (menuHandle != null)
        {
            return menuHandle;
        }

        return vrControllerTransform;
    }

    private static void SetupPreviewRoot(Transform root, float angle)
    {
        const float distance = 4.2f;
        // The point (0, 0.5, 4.2) is turned about the world up axis by angle; for -38 degrees that
        // gives about (-2.59, 0.5, 3.31).
        var tilt = Quaternion.AngleAxis(angle, Vector3.up);
        var position = tilt * new Vector3(0, 0.5f, distance);
        // The root is tipped -90 degrees about X first and then given the same turn, so its
        // orientation follows the offset direction.
        var rotation = tilt * Quaternion.Euler(-90f, 0, 0);
        root.SetPositionAndRotation(position, rotation);
        root.gameObject.AddComponent<IdleAnimation>();
    }

    private class IdleAnimation : MonoBehaviour
    {
        private Vector3 _origin;

        /// <summary>
        /// Start runs after AddComponent has returned, so the captured origin is the position
        /// SetupPreviewRoot set.
        /// </summary>
        private void Start()
        {
            _origin = transform.position;
        }

        private void Update()
        {
            var position = _origin;
            // Bobs 0.01 units up and down around the origin, one cycle every 2π seconds (about 6.3
            // s).
            position.y += 0.01f * Mathf.Sin(Time.time);
            transform.position = position;
        }
    }
}
