/*
 * Loads images from a user folder as Texture2D options, with a "None" option placed first.
 * LoadOrError is the lookup that never fails: when an id is unknown or an image does not load, it
 * logs the reason and returns the bundled missing texture. Removing an option deletes its file and
 * marks the listing for rebuild.
 */
using System;
using System.IO;
using JetBrains.Annotations;
using UnityEngine;

namespace BelbeVo.Storages
{
    /// <summary>
    /// PNG and JPEG files from the Textures folder beside the presets. "None" (the empty id) comes
    /// first and means no custom texture.
    /// </summary>
    [UsedImplicitly]
    public class CustomTexturesStorage : AbstractFilesStorage<Texture2D, CustomTexturesStorage>
    {
        public static readonly PixelTextureStorageOption NoneOption = new PixelTextureStorageOption(string.Empty, "None", Color.white);

        protected override string DirectoryPath { get; } = Path.Combine(Plugin.UserDataDirectory, "Textures");

        public override IStorageOption<Texture2D> GetDefaultOption()
        {
            return NoneOption;
        }

        /// <summary>
        /// Never fails: an unknown id or a file that doesn't load gives the missing texture.
        /// </summary>
        public Texture2D LoadOrError(string id)
        {
            // The preset reason remains only when TryGetOption fails, because && then skips
            // TryLoad; if TryLoad runs, its out parameter overwrites the reason.
            var failReason = "not found";
            if (TryGetOption(id, out var option) && option.TryLoad(out var texture, out failReason))
                return texture;

            Plugin.Error($"Unable to load texture {id}! Reason: {failReason}");
            return BundleLoader.Textures.missingTexture;
        }

        protected override bool TryLoadItem(string absolutePath, out Texture2D result, out string failReason)
        {
            try
            {
                // The 2×2 size is only a placeholder, because LoadImage resizes the texture to the
                // decoded image, and the name comes from the file name.
                result = new Texture2D(2, 2) { name = Path.GetFileNameWithoutExtension(absolutePath) };
                if (result.LoadImage(File.ReadAllBytes(absolutePath)))
                {
                    failReason = "";
                    return true;
                }

                failReason = "Not a PNG or JPEG image";
            }
            catch (Exception exception)
            {
                failReason = exception.Message;
            }

            // Both failure paths end here and give a null result with the reason already set.
            result = null!;
            return false;
        }

        protected override bool TryRemoveItem(string absolutePath, out string failReason)
        {
            try
            {
                File.Delete(absolutePath);
            }
            catch (Exception exception)
            {
                failReason = exception.Message;
                return false;
            }

            // After a successful delete, the next lookup rebuilds the list without the file. A
            // failed delete returns before this point and leaves the cached list as it was.
            MarkOptionsDirty();
            failReason = "";
            return true;
        }

        protected override void FillOptionsList()
        {
            // None is added ahead of the file options so it always comes first, and it remains
            // even when the base returns early because the folder is missing.
            OptionsList.Add(NoneOption);
            base.FillOptionsList();
        }
    }
}
