/*
 * A ScriptableObject asset that holds prefab references for the trail, saber, particle and preview
 * components and a few UI objects. These are assigned in the inspector and exposed as plain
 * fields.
 */
using BelbeVo.ParticleSystems;
using BelbeVo.Sabers;
using BelbeVo.Trails;
using UnityEngine;

namespace BelbeVo.Collections
{
    [CreateAssetMenu(fileName = "BundledObjects", menuName = "Solvaren/BundledObjects")]
    internal class BundledObjects : ScriptableObject
    {
        public SimpleTrail simpleTrailPrefab;
        public BlurSaber blurSaberPrefab;
        public SparksPS sparksPrefab;
        public RibbonsPS ribbonsPrefab;
        public PointsPS pointsPrefab;
        public SaberPreviewController saberPreviewController;

        [Header("UI")]
        public GameObject floatingScreenHandle;
        public GameObject belbeVoLogo;
    }
}
