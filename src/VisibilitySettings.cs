/*
 * Decides where an object is shown. Simple mode derives the object's activity and its camera layer
 * from the hmd, desktop and reflections flags. Advanced mode keeps the object active and uses
 * layerOverride. inGame and inMenu are stored but not read in this struct, and all three presets
 * keep them true and use DefaultLayer as the override.
 */
using System;
using CameraUtils.Core;
using Newtonsoft.Json;

namespace BelbeVo;

[Serializable]
public struct VisibilitySettings
{
    /// <summary>
    /// The layer numbers GetVisibilityLayer picks for each combination of hmd, desktop and
    /// reflections in Simple mode.
    /// </summary>
    private const VisibilityLayer DefaultLayer = (VisibilityLayer)12;
    private const VisibilityLayer HmdAndDesktopLayer = (VisibilityLayer)21;
    private const VisibilityLayer HmdOnlyLayer = (VisibilityLayer)17;
    private const VisibilityLayer HmdAndReflectionsLayer = (VisibilityLayer)24;
    private const VisibilityLayer DesktopOnlyLayer = (VisibilityLayer)18;
    private const VisibilityLayer DesktopAndReflectionsLayer = (VisibilityLayer)23;

    public VisibilityMode mode;
    public bool hmd;
    public bool desktop;
    public bool reflections;
    public VisibilityLayer layerOverride;

    public bool inGame;
    public bool inMenu;

    [JsonConstructor]
    public VisibilitySettings(int a)
    {
        mode = VisibilityMode.Simple;
        hmd = true;
        desktop = true;
        reflections = true;
        layerOverride = DefaultLayer;
        inGame = true;
        inMenu = true;
    }

    public VisibilitySettings(VisibilityMode mode, bool hmd, bool desktop, bool reflections, VisibilityLayer layerOverride, bool inGame, bool inMenu)
    {
        this.mode = mode;
        this.hmd = hmd;
        this.desktop = desktop;
        this.reflections = reflections;
        this.layerOverride = layerOverride;
        this.inGame = inGame;
        this.inMenu = inMenu;
    }

    public static VisibilitySettings Everything => new(VisibilityMode.Simple, true, true, true, DefaultLayer, true, true);
    public static VisibilitySettings Nothing => new(VisibilityMode.Simple, false, false, false, DefaultLayer, true, true);
    public static VisibilitySettings EverythingExceptMirror => new(VisibilityMode.Simple, true, true, false, DefaultLayer, true, true);

    /// <summary>
    /// In Simple mode the object is inactive when neither hmd nor desktop is set, even with
    /// reflections on; Advanced and unknown modes are always active.
    /// </summary>
    public readonly bool IsObjectActive()
    {
        switch (mode) {
            case VisibilityMode.Simple:
                return hmd || desktop;
            case VisibilityMode.Advanced:
            default:
                return true;
        }
    }

    /// <summary>
    /// In Simple mode this is true exactly when GetVisibilityLayer returns DefaultLayer.
    /// </summary>
    public readonly bool UsesDefaultLayer()
    {
        switch (mode) {
            case VisibilityMode.Simple:
                return hmd && desktop && reflections;
            case VisibilityMode.Advanced:
            default:
                return false;
        }
    }

    /// <summary>
    /// Unlike the two methods above, this sends unknown modes into the Simple branch. E.g. hmd off,
    /// desktop on and reflections off returns DesktopOnlyLayer. With hmd and desktop both off it
    /// still returns a desktop layer, a case IsObjectActive reports as inactive.
    /// </summary>
    public readonly VisibilityLayer GetVisibilityLayer()
    {
        switch (mode) {
            case VisibilityMode.Simple:
            default: {
                if (hmd && desktop)
                    return reflections ? DefaultLayer : HmdAndDesktopLayer;
                if (hmd)
                    return reflections ? HmdAndReflectionsLayer : HmdOnlyLayer;
                return reflections ? DesktopAndReflectionsLayer : DesktopOnlyLayer;
            }
            case VisibilityMode.Advanced:
                return layerOverride;
        }
    }
}
