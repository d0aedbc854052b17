/*
 * Applies visibility settings to a game object. Default-layer settings leave it untouched.
 * Inactive settings hide it with zero scale, disabled renderers and disabled saber trails.
 * Otherwise its whole hierarchy moves to the settings' layer.
 */
using CameraUtils.Core;
using IPA.Utilities;
using UnityEngine;

namespace BelbeVo;

internal static class VisibilityExtensions
{
    public static void ApplyVisibilitySettings(this GameObject gameObject, VisibilitySettings visibilitySettings)
    {
        if (visibilitySettings.UsesDefaultLayer())
        {
            return;
        }

        if (!visibilitySettings.IsObjectActive())
        {
            gameObject.transform.localScale = Vector3.zero;

            foreach (var renderer in gameObject.GetComponentsInChildren<Renderer>())
            {
                renderer.enabled = false;
            }

            var trails = gameObject.GetComponentsInChildren<SaberTrail>();

            foreach (var trail in trails)
            {
                // The trail's renderer is read from its private _trailRenderer field and disabled
                // as well.
                var trailRenderer = trail.GetField<SaberTrailRenderer, SaberTrail>("_trailRenderer");
                trailRenderer.enabled = false;
            }

            return;
        }

        VisibilityUtils.SetLayerRecursively(gameObject.transform, visibilitySettings.GetVisibilityLayer());
    }
}
