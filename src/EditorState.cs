/*
 * Static state for the saber editor: one preview ModuleGroupConfig held in FullConfig, observable
 * flags and selections, and input contexts for preview and editor settings. Several contexts are
 * built from values in MainPluginConfig.Editor, so MainPluginConfig.Initialize must run before any
 * member here is first touched; otherwise the static initializers dereference a null Editor and
 * type initialization fails. Initialize must then be called explicitly to fill in GroupConfig and
 * attach listeners. After that, preview color edits flow into GroupConfig and swing-rate edits
 * update the BPM label.
 */
using System;
using BelbeVo.UI;
using BelbeVo.Storages;
using UnityEngine;

namespace BelbeVo;

public static class EditorState
{
    /// <summary>
    /// The only preview group; its preset, visibility and smoothing flag are assigned in
    /// InitializeConfig, not here.
    /// </summary>
    public static readonly ModuleGroupConfig GroupConfig = new();
    public static readonly SolvarenObservableList<ModuleGroupConfig> FullConfig = new();

    public static readonly IObservableValue<bool> IsOpened = new ObservableValue<bool>(false);
    public static readonly IObservableValue<bool> DriversPreviewActive = new ObservableValue<bool>(false);

    public static readonly IObservableValue<string> SelectedTab = new ObservableValue<string>();
    public static readonly IObservableValue<IModuleConfig> SelectedConfig = new ObservableValue<IModuleConfig>(null);
    public static readonly IObservableValue<SaberType> PreviewSaberType = new ObservableValue<SaberType>(SaberType.SaberA);

    public static readonly StringInputContext PresetName = new("NewPreset")
    {
        Header = "Preset Name",
        Label = "Preset Name"
    };

    public static readonly ColorTransformInputContext ColorSettings = new(ColorControllerSettings.Identity)
    {
        Header = "Preview Color Transform",
        Label = "Preview Color Transform"
    };

    internal static readonly NumberInputContext UIScale = new(MainPluginConfig.Editor.EditorUIScale)
    {
        Header = "UI Scale",
        DecimalsCount = 2,
        MinValue = 0.5f,
        MaxValue = 1.5f
    };

    internal static readonly NumberInputContext UICurvature = new(MainPluginConfig.Editor.EditorUICurvature)
    {
        Header = "UI Curvature",
        DecimalsCount = 2,
        MinValue = 0.0f,
        MaxValue = 1.0f
    };

    public static readonly NumberInputContext SwingsPerSecond = new(MainPluginConfig.Editor.PreviewSwingsPerSecond)
    {
        Header = "Swings Per Second",
        Label = "Swings Per Second",
        DecimalsCount = 2,
        MinValue = 0f,
        MaxValue = 10f
    };

    public static readonly ColorInputContext BubbleColor = new(MainPluginConfig.Editor.PreviewBackgroundColor)
    {
        Header = "Preview Background Color",
        Label = "Background Color",
        BlendingMode = Rendering.BlendingMode.AlphaBlend
    };

    public static readonly BoolInputContext GizmosEnabled = new(MainPluginConfig.Editor.GizmosEnabled)
    {
        Header = "Gizmos Enabled",
        Label = "Gizmos"
    };

    /// <summary>
    /// The driver preview contexts have no backing config value and are limited to 0..1. A to D are
    /// combined by GetDriversAsVector4, and SpawnDriverContext is not part of that vector.
    /// </summary>
    public static readonly NumberInputContext DriverAContext = new()
    {
        Header = "Driver A Preview Value",
        Label = "Driver A",
        MinValue = 0f,
        MaxValue = 1f
    };

    public static readonly NumberInputContext DriverBContext = new()
    {
        Header = "Driver B Preview Value",
        Label = "Driver B",
        MinValue = 0f,
        MaxValue = 1f
    };

    public static readonly NumberInputContext DriverCContext = new()
    {
        Header = "Driver C Preview Value",
        Label = "Driver C",
        MinValue = 0f,
        MaxValue = 1f
    };

    public static readonly NumberInputContext DriverDContext = new()
    {
        Header = "Driver D Preview Value",
        Label = "Driver D",
        MinValue = 0f,
        MaxValue = 1f
    };

    public static readonly NumberInputContext SpawnDriverContext = new()
    {
        Header = "Particles Spawn Driver Preview",
        Label = "Spawn Driver",
        MinValue = 0f,
        MaxValue = 1f
    };

    public static event Action FakeCutEvent;

    public static void Initialize()
    {
        // C# Static constructors... just c# things...
        InitializeConfig();
        InitializeInputContexts();
    }

    #region Initialization

    private static void InitializeConfig()
    {
        // Preview group with no preset, visible everywhere and with smoothing ignored; it is then
        // added to FullConfig.
        GroupConfig.PresetId.SetValue("None", GroupConfig);
        GroupConfig.Visibility.SetValue(VisibilitySettings.Everything, GroupConfig);
        GroupConfig.IgnoreSmoothing.SetValue(true, GroupConfig);

        FullConfig.AddItem(GroupConfig);
    }

    private static void InitializeInputContexts()
    {
        // Each preview color edit is copied into GroupConfig.ColorSettings; the context starts
        // from Identity.
        ColorSettings.AddStateListener(OnColorSettingsChanged, GroupConfig);
        SwingsPerSecond.AddStateListener(OnSPSChanged, SwingsPerSecond);
    }

    #endregion

    #region ParticlesConfig

    /// <summary>
    /// Drivers A to D fill x to w in order; e.g. A 0.2, B 1, C 0, D 0.5 gives (0.2, 1, 0, 0.5).
    /// </summary>
    public static Vector4 GetDriversAsVector4()
    {
        return new Vector4(DriverAContext.Value, DriverBContext.Value, DriverCContext.Value, DriverDContext.Value);
    }

    #endregion

    #region Handlers

    private static void OnColorSettingsChanged(ColorControllerSettings value, ObservableValueState state)
    {
        GroupConfig.ColorSettings.SetValue(value, GroupConfig);
    }

    /// <summary>
    /// Converts swings per second to a per-minute count for the label suffix: 1.25 gives 75 BPM,
    /// and 0.51 gives 30.6, which rounds to 31. Postfix is a plain assignment, so listeners are
    /// notified explicitly afterwards.
    /// </summary>
    private static void OnSPSChanged(float value, ObservableValueState state)
    {
        var bpm = Mathf.RoundToInt(value * 60f);
        SwingsPerSecond.Postfix = $"<size=50%> ({bpm} BPM)</size>";
        SwingsPerSecond.NotifyPropertiesChanged();
    }
    #endregion

    #region Methods
    /// <summary>
    /// Raises FakeCutEvent for its subscribers; with none attached the call does nothing.
    /// </summary>
    public static void DoFakeCut()
    {
        FakeCutEvent?.Invoke();
    }
    #endregion
}
