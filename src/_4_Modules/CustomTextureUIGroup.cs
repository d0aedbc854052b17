/*
 * Provides the editor fields for a sprite-sheet texture: an image picked from
 * CustomTexturesStorage, the frame grid, the frame count and the time per frame. An owning group
 * reads and writes these through CustomTextureId and AnimationLayout, and OnValidate passes
 * through to the parent group given to Construct.
 */
using BelbeVo.Storages;
using BelbeVo.UI;
using BelbeVo.UI.Attributes;
using JetBrains.Annotations;
using UnityEngine;

namespace BelbeVo._4_Modules
{
    public class CustomTextureUIGroup : AbstractSolvarenUIGroup
    {
        /// <summary>
        /// Holds a storage option rather than a bare id; CustomTextureId takes the Id from whatever
        /// option is selected.
        /// </summary>
        [SolvarenStorageField] private StorageInputContext _customTexture = new StorageInputContext
        {
            Header = "Image File", Label = "Image File", Storage = CustomTexturesStorage.Instance
        };

        /// <summary>
        /// The number fields are floats limited to whole numbers in the UI; AnimationLayout rounds
        /// them to ints.
        /// </summary>
        [SolvarenNumberField(Header = "Frames Per Row", Label = "Frames Per Row", DecimalsCount = 0, MinValue = 0)]
        private float _framesPerRow;

        [SolvarenNumberField(Header = "Frames Per Column", Label = "Frames Per Column", DecimalsCount = 0, MinValue = 0)]
        private float _framesPerColumn;

        [SolvarenNumberField(Header = "Total Frames", Label = "Total Frames", DecimalsCount = 0, MinValue = 0)]
        private float _totalFrames;

        [SolvarenNumberField(Header = "Frame Duration", Label = "Frame Duration", Postfix = "<size=70%> ms</size>", DecimalsCount = 0,
            MinValue = 1)]
        private float _frameDurationMilliseconds;

        private ISolvarenUIGroup _parent;
        
        [CanBeNull]
        public string CustomTextureId
        {
            // Null when no option is selected.
            get => _customTexture.Value?.Id;
            set
            {
                // An id that storage does not know is wrapped in MissingTextureStorageOption, so
                // the field keeps the id and reading CustomTextureId afterwards returns it.
                if (!CustomTexturesStorage.Instance.TryGetOption(value, out var option))
                    option = new MissingTextureStorageOption(value);
                _customTexture.SetValue(option, this);
            }
        }

        public AnimationLayout AnimationLayout
        {
            // Builds a new layout on each read: counts are rounded, and the duration goes from
            // milliseconds to seconds, so 40 becomes 0.04.
            get => new AnimationLayout
            {
                framesPerRow = Mathf.RoundToInt(_framesPerRow),
                framesPerColumn = Mathf.RoundToInt(_framesPerColumn),
                totalFrames = Mathf.RoundToInt(_totalFrames),
                frameDuration = _frameDurationMilliseconds / 1000f
            };
            set
            {
                _framesPerRow = value.framesPerRow;
                _framesPerColumn = value.framesPerColumn;
                _totalFrames = value.totalFrames;
                // Reverse of the getter: a frame duration of 0.04 seconds is stored as 40
                // milliseconds.
                _frameDurationMilliseconds = value.frameDuration * 1000f;
            }
        }

        public void Construct(ISolvarenUIGroup parent)
        {
            _parent = parent;
        }

        /// <summary>
        /// Does nothing until Construct has supplied a parent.
        /// </summary>
        public override void OnValidate()
        {
            _parent?.OnValidate();
        }
    }
}
