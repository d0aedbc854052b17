/*
 * Extension methods that configure a material's blending, depth write, culling, colour transform,
 * animation layout and distortion. They do this through shader keywords and int, float and vector
 * properties. For blending, the keyword and the blend-state properties are set together, so the
 * chosen shader variant always matches the blend operation and factors.
 */
using UnityEngine;
using UnityEngine.Rendering;
using HarmonyLib;

namespace BelbeVo.Rendering {
  public static class RenderingUtils {
    public static readonly int BlendOpPropertyId = Shader.PropertyToID("_BlendOp");
    public static readonly int SrcFactorPropertyId = Shader.PropertyToID("_SrcFactor");
    public static readonly int DstFactorPropertyId = Shader.PropertyToID("_DstFactor");
    public static readonly int ColorMaskPropertyId = Shader.PropertyToID("_ColorMask");
    public static readonly int ZWritePropertyId = Shader.PropertyToID("_ZWrite");
    public static readonly int CullPropertyId = Shader.PropertyToID("_Cull");
    
    private const string AddKeyword = "SOLVAREN_ADD";
    private const string SubtractKeyword = "SOLVAREN_SUBTRACT";
    private const string AlphaBlendKeyword = "SOLVAREN_ALPHABLEND";

    /// <summary>
    /// The RGBA mask writes all four channels. Alpha blending uses the RGB mask, which leaves the
    /// target's alpha channel unchanged.
    /// </summary>
    public const ColorWriteMask RgbaColorMask = ColorWriteMask.Alpha | ColorWriteMask.Blue | ColorWriteMask.Green | ColorWriteMask.Red;
    public const ColorWriteMask RgbColorMask = ColorWriteMask.Blue | ColorWriteMask.Green | ColorWriteMask.Red;

    /// <summary>
    /// Each supported mode enables exactly one of the three blend keywords and disables the other
    /// two, so switching modes never leaves two active. An unsupported value is logged and the
    /// material is left unchanged.
    /// </summary>
    public static void SetBlendingMode(this Material material, BlendingMode blendingMode) {
      switch (blendingMode) {
        case BlendingMode.Add:
          material.EnableKeyword(AddKeyword);
          material.DisableKeyword(SubtractKeyword);
          material.DisableKeyword(AlphaBlendKeyword);
          material.SetInt(BlendOpPropertyId, (int)BlendOp.Add);
          material.SetInt(SrcFactorPropertyId, (int)BlendMode.One);
          material.SetInt(DstFactorPropertyId, (int)BlendMode.One);
          material.SetInt(ColorMaskPropertyId, (int)RgbaColorMask);
          break;
        case BlendingMode.Subtract:
          material.DisableKeyword(AddKeyword);
          material.EnableKeyword(SubtractKeyword);
          material.DisableKeyword(AlphaBlendKeyword);
          // ReverseSubtract computes destination minus source. With both factors set to One, the
          // result is the existing colour minus the drawn colour.
          material.SetInt(BlendOpPropertyId, (int)BlendOp.ReverseSubtract);
          material.SetInt(SrcFactorPropertyId, (int)BlendMode.One);
          material.SetInt(DstFactorPropertyId, (int)BlendMode.One);
          material.SetInt(ColorMaskPropertyId, (int)RgbaColorMask);
          break;
        case BlendingMode.AlphaBlend:
          material.DisableKeyword(AddKeyword);
          material.DisableKeyword(SubtractKeyword);
          material.EnableKeyword(AlphaBlendKeyword);
          material.SetInt(BlendOpPropertyId, (int)BlendOp.Add);
          // Standard alpha blending: result = src * srcAlpha + dst * (1 - srcAlpha).
          material.SetInt(SrcFactorPropertyId, (int)BlendMode.SrcAlpha);
          material.SetInt(DstFactorPropertyId, (int)BlendMode.OneMinusSrcAlpha);
          material.SetInt(ColorMaskPropertyId, (int)RgbColorMask);
          break;
        default:
          Plugin.Error($"Unsupported BlendingMode: {blendingMode}");
          break;
      }
    }

    public static void SetZWrite(this Material material, bool value) {
      // The shader property takes an int, so true becomes 1 and false becomes 0.
      material.SetInt(ZWritePropertyId, value ? 1 : 0);
    }

    public static void SetCullMode(this Material material, CullMode cullMode) {
      material.SetInt(CullPropertyId, (int)cullMode);
    }

    private const string HueShiftKeyword = "SOLVAREN_SHIFT_HUE";
    private const string HueOverrideKeyword = "SOLVAREN_OVERRIDE_HUE";
    private static readonly int HsbTransformPropertyId = Shader.PropertyToID("_HSBTransform");

    public static void SetHsbTransform(this Material material, HsbTransform transform) {
      switch (transform.type) {
        case ColorTransformType.HueShift:
          material.EnableKeyword(HueShiftKeyword);
          material.DisableKeyword(HueOverrideKeyword);
          break;
        case ColorTransformType.HueOverride:
        // NotesColor falls through to the same keyword as HueOverride, so both use the
        // hue-override shader variant.
        case ColorTransformType.NotesColor:
          material.DisableKeyword(HueShiftKeyword);
          material.EnableKeyword(HueOverrideKeyword);
          break;
        // Original and any unlisted type disable both keywords.
        case ColorTransformType.Original:
        default:
          material.DisableKeyword(HueShiftKeyword);
          material.DisableKeyword(HueOverrideKeyword);
          break;
      }

      // The transform vector is written in every case, whichever keyword ended up enabled.
      material.SetVector(HsbTransformPropertyId, transform.AsVector4());
    }

    private static readonly int AnimationLayoutPropertyId = Shader.PropertyToID("_AnimationLayout");
    
    public static void SetAnimationLayout(this Material material, AnimationLayout settings) {
      // Relies on an implicit conversion from AnimationLayout to Vector4.
      material.SetVector(AnimationLayoutPropertyId, settings);
    }
    
    private const string DistortionKeyword = "SOLVAREN_DISTORTION";
    private static readonly int DistortionPropertyId = Shader.PropertyToID("_Distortion");

    public static void SetDistortionProperties(this Material material, bool enabled, float multiplier) {
      // When distortion is disabled, only the keyword is turned off, and the previous multiplier
      // value stays on the material.
      if (enabled) {
        material.EnableKeyword(DistortionKeyword);
        material.SetFloat(DistortionPropertyId, multiplier);
      } else {
        material.DisableKeyword(DistortionKeyword);
      }
    }
  }
}
