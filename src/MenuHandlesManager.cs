/*
 * Collects each menu controller's handle mesh renderers once at start, then turns them on or off
 * whenever one of three observed values changes. Each listener stores its latest value and calls
 * UpdateVisibility, which decides both hands from the stored flags. A controller with no
 * MenuHandle child leaves its list empty, so that hand is never touched.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using SiraUtil.Zenject;
using UnityEngine;
using Zenject;

namespace BelbeVo;

/// <summary>
/// Hides the stock menu handle meshes where BelbeVo blades would overlap them.
/// </summary>
[UsedImplicitly]
internal class MenuHandlesManager : MonoBehaviour
{
    [UsedImplicitly, Inject]
    private MenuPlayerController _menuPlayerController = null!;

    /// <summary>
    /// Filled in Start before the listeners are added, so every UpdateVisibility call sees the full
    /// lists.
    /// </summary>
    private readonly List<MeshRenderer> _leftMenuHandleRenderers = new();
    private readonly List<MeshRenderer> _rightMenuHandleRenderers = new();

    private bool _menuSabersInHands;
    private bool _presetEditorActive;
    private SaberPreviewType _editorPreviewType;

    public void Start()
    {
        InitializeMenuHandles();

        PluginState.MenuSabersInHands.AddStateListener(OnMenuSabersInHandsChanged, this);
        EditorState.IsOpened.AddStateListener(OnPresetEditorStateChanged, this);
        MainPluginConfig.Editor.PreviewType.AddStateListener(OnPreviewTypeChanged, this);
    }

    public void OnDestroy()
    {
        // Removal mirrors Start, so the shared observables stop calling into a destroyed
        // component.
        PluginState.MenuSabersInHands.RemoveStateListener(OnMenuSabersInHandsChanged);
        EditorState.IsOpened.RemoveStateListener(OnPresetEditorStateChanged);
        MainPluginConfig.Editor.PreviewType.RemoveStateListener(OnPreviewTypeChanged);
    }

    private void OnPreviewTypeChanged(SaberPreviewType value, ObservableValueState state)
    {
        _editorPreviewType = value;
        UpdateVisibility();
    }

    private void OnMenuSabersInHandsChanged(bool value, ObservableValueState state)
    {
        _menuSabersInHands = value;
        UpdateVisibility();
    }

    private void OnPresetEditorStateChanged(bool value, ObservableValueState state)
    {
        _presetEditorActive = value;
        UpdateVisibility();
    }

    private void UpdateVisibility()
    {
        bool leftVisible;
        bool rightVisible;

        // Priority order: sabers in hands hide both handles; otherwise an open editor hides only
        // the previewed hand (LeftHand gives left hidden and right shown, and any other type shows
        // both); otherwise both handles are shown.
        if (_menuSabersInHands)
        {
            leftVisible = rightVisible = false;
        }
        else if (_presetEditorActive)
        {
            leftVisible = _editorPreviewType != SaberPreviewType.LeftHand;
            rightVisible = _editorPreviewType != SaberPreviewType.RightHand;
        }
        else
        {
            leftVisible = rightVisible = true;
        }

        foreach (var meshRenderer in _leftMenuHandleRenderers)
        {
            meshRenderer.enabled = leftVisible;
        }

        foreach (var meshRenderer in _rightMenuHandleRenderers)
        {
            meshRenderer.enabled = rightVisible;
        }
    }

    private void InitializeMenuHandles()
    {
        ScanMenuHandle(_menuPlayerController.leftController, _leftMenuHandleRenderers);
        ScanMenuHandle(_menuPlayerController.rightController, _rightMenuHandleRenderers);
    }

    private static void ScanMenuHandle(VRController vrController, List<MeshRenderer> dest)
    {
        // ReSharper disable once StringLiteralTypo
        var menuHandle = vrController.transform.Find("MenuHandle");

        // With no MenuHandle child, no renderers are collected for this hand.
        if (menuHandle == null)
        {
            return;
        }

        var childCount = menuHandle.childCount;

        for (var i = 0; i < childCount; i++)
        {
            var child = menuHandle.GetChild(i);

            // we don't want the MenuHandleNote which is the music note
            switch (child.name)
            {
                // ReSharper disable StringLiteralTypo
                case "Glowing":
                case "Normal":
                // ReSharper enable StringLiteralTypo
                case "FakeGlow0":
                case "FakeGlow1":
                    // Includes renderers on nested objects, but GetComponentsInChildren skips
                    // inactive ones, so handle meshes inactive at Start are never toggled.
                    dest.AddRange(child.GetComponentsInChildren<MeshRenderer>());
                    break;
            }
        }
    }
}
