/*
 * Reads the asset bundle embedded in the assembly and takes its three collection assets, looking
 * each up by its type name. The static constructor runs once, before the first use of any of the
 * three fields.
 */
using System.IO;
using System.Reflection;
using BelbeVo.Collections;
using UnityEngine;

namespace BelbeVo
{
    /// <summary>
    /// The embedded asset bundle and its collections, loaded once on first use.
    /// </summary>
    internal static class BundleLoader
    {
        private const string BundleResourceName = "BelbeVo._9_Resources.belbevo.bundle";

        public static readonly BundledMaterials Materials;
        public static readonly BundledTextures Textures;
        public static readonly BundledObjects Objects;

        static BundleLoader()
        {
            using var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(BundleResourceName)!;
            using var memory = new MemoryStream();
            stream.CopyTo(memory);

            // LoadFromMemory needs a byte array, so the resource stream is first copied whole into
            // a memory stream.
            var bundle = AssetBundle.LoadFromMemory(memory.ToArray());
            Materials = bundle.LoadAsset<BundledMaterials>(nameof(BundledMaterials));
            Textures = bundle.LoadAsset<BundledTextures>(nameof(BundledTextures));
            Objects = bundle.LoadAsset<BundledObjects>(nameof(BundledObjects));
        }
    }
}
