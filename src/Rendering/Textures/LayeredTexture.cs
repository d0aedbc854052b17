/*
 * Describes a procedural texture as up to two layers of shape parameters. It is passed to the
 * material as a 4x4 matrix instead of a texture. Static presets build common layer layouts,
 * ApplySettings stores one, and SetMaterialProperties packs the stored settings through AsMatrix.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using static UnityEngine.Mathf;
using Newtonsoft.Json;

namespace BelbeVo.Rendering.Textures {
  public class LayeredTexture : ISolvarenTexture {
    private Settings _settings;

    public static LayerSettings CircleLayer => new LayerSettings() {
      centerOffset = Vector2.zero,
      scale = Vector2.one,
      power = Vector2.one,
      falloff = 1,
      intensity = 1
    };

    /// <summary>
    /// Matches CircleLayer except that intensity is 0. AsMatrix uses it to fill a missing layer
    /// slot.
    /// </summary>
    public static LayerSettings EmptyLayer => new LayerSettings() {
      centerOffset = Vector2.zero,
      scale = Vector2.one,
      power = Vector2.one,
      falloff = 1,
      intensity = 0
    };

    public static Settings Circle => new Settings() {
      layers = new List<LayerSettings>() {
        CircleLayer,
        EmptyLayer
      }
    };

    public static Settings TrailWithBackground => new Settings() {
      layers = new List<LayerSettings>() {
        new LayerSettings() {
          centerOffset = new Vector2(0, -0.8f),
          scale = Vector2.one,
          power = Vector2.one,
          falloff = 1,
          intensity = 0.3f
        },
        new LayerSettings() {
          centerOffset = new Vector2(0, -0.8f),
          scale = new Vector2(0.2f, 1),
          power = Vector2.one,
          falloff = 1,
          intensity = 1
        }
      }
    };

    public void ApplySettings(Settings settings) {
      _settings = settings;
    }
    
    public void SetMaterialProperties(Material material, int texturePropertyId) {
      material.SetMatrix(texturePropertyId, _settings.AsMatrix());
    }

    [Serializable]
    public struct LayerSettings {
      public Vector2 centerOffset;
      public Vector2 scale;
      public Vector2 power;
      public float falloff;
      public float intensity;

      /// <summary>
      /// The int parameter is unused. It only gives the struct a constructor that JSON
      /// deserialization starts from, with these defaults and full intensity.
      /// </summary>
      [JsonConstructor]
      public LayerSettings(int a) {
        centerOffset = Vector2.zero;
        scale = Vector2.one;
        power = Vector2.one;
        falloff = 1;
        intensity = 1;
      }
    }

    [Serializable]
    public struct Settings {
      public List<LayerSettings> layers;
      
      [JsonConstructor]
      public Settings(int a) {
        layers = new List<LayerSettings>() {
          new LayerSettings(0)
        };
      }

      /// <summary>
      /// Packs 8 floats per layer: layer 0 fills rows 0 and 1, and layer 1 fills rows 2 and 3, in
      /// the order offset xy, scale xy, power xy, falloff, intensity. Layers past the second are
      /// ignored. For Circle, m13 = 1 (first layer's intensity) and m33 = 0 (EmptyLayer).
      /// </summary>
      public Matrix4x4 AsMatrix() {
        Matrix4x4 matrix = default;

        var item = layers.Count > 0 ? layers[0] : EmptyLayer;
        matrix.m00 = item.centerOffset.x;
        matrix.m01 = item.centerOffset.y;
        matrix.m02 = item.scale.x;
        matrix.m03 = item.scale.y;
        matrix.m10 = item.power.x;
        matrix.m11 = item.power.y;
        matrix.m12 = item.falloff;
        matrix.m13 = item.intensity;
        
        item = layers.Count > 1 ? layers[1] : EmptyLayer;
        matrix.m20 = item.centerOffset.x;
        matrix.m21 = item.centerOffset.y;
        matrix.m22 = item.scale.x;
        matrix.m23 = item.scale.y;
        matrix.m30 = item.power.x;
        matrix.m31 = item.power.y;
        matrix.m32 = item.falloff;
        matrix.m33 = item.intensity;
        
        return matrix;
      }
    }
  }
}
