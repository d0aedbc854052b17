/*
 * A ScriptableObject asset that holds the default textures, UI icon sprites and credit avatars,
 * all assigned in the inspector. Its one method chooses a fallback trail texture from the trail
 * type and material type.
 */
using BelbeVo.Rendering;
using BelbeVo.Trails;
using UnityEngine;

namespace BelbeVo.Collections
{
    [CreateAssetMenu(fileName = "BundledTextures", menuName = "Solvaren/BundledTextures")]
    internal class BundledTextures : ScriptableObject
    {
        /// <summary>
        /// MissingTextureStorageOption returns this texture, through BundleLoader.Textures, for an
        /// option whose source is missing.
        /// </summary>
        public Texture2D missingTexture;
        
        public Texture2D defaultDistortionTexture;
        public Texture2D defaultTipTrailTexture;
        public Texture2D defaultBladeTrailTexture;
        
        [Header("<- UI ---------")]
        public Sprite CopyIcon;
        public Sprite PasteIcon;
        public Sprite CircleIcon;
        public Sprite EaseIcon;
        public Sprite SmoothIcon;
        public Sprite LinearIcon;
        public Sprite ConstantIcon;
        public Sprite DeleteIcon;
        
        public Sprite HmdIcon;
        public Sprite DesktopIcon;
        public Sprite MirrorIcon;
        public Sprite AbovePreviewWindowIcon;
        public Sprite AboveEditorWindowIcon;
        public Sprite LeftHandIcon;
        public Sprite RightHandIcon;
        public Sprite ShowIcon;
        public Sprite HideIcon;
        public Sprite EyePlusIcon;
        
        public Sprite ColorIcon;
        public Sprite TweaksIcon;
        public Sprite GearIcon;
        public Sprite DriverIcon;
        
        [Header("<- Credits ---------")]
        public Sprite SolvarenAvatar;
        public Sprite SyncAvatar;
        public Sprite BeatLeaderAvatar;
        public Sprite PriberiaAvatar;

        /// <summary>
        /// The material type is checked before the trail type, so every distortion material gets
        /// defaultDistortionTexture. For example, (Tip, Distortion) returns the distortion texture
        /// and (Tip, Default) returns defaultTipTrailTexture. Blade and any other value, including
        /// an out-of-range cast, return defaultBladeTrailTexture.
        /// </summary>
        public Texture2D GetDefaultTrailTexture(SimpleTrailType trailType, MaterialType materialType)
        {
            if (materialType == MaterialType.Distortion) return defaultDistortionTexture;

            return trailType switch
            {
                SimpleTrailType.Tip => defaultTipTrailTexture,
                SimpleTrailType.Blade => defaultBladeTrailTexture,
                _ => defaultBladeTrailTexture
            };
        }
    }
}
