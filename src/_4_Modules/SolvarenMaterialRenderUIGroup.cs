/*
 * Edits three members of SolvarenMaterialManager.Settings: blending mode, render queue and
 * always-on-top. GetSettings lays these over settings supplied by the caller, so other members
 * keep their values. ApplySettings loads the three members back into the fields. OnValidate passes
 * through to the parent set by Construct.
 */
using BelbeVo.Rendering;
using BelbeVo.UI;
using BelbeVo.UI.Attributes;
using UnityEngine;

namespace BelbeVo._4_Modules
{
    public class SolvarenMaterialRenderUIGroup : AbstractSolvarenUIGroup
    {
        [SolvarenEnumField(Header = "Blending Mode", Label = "Blending Mode")]
        public BlendingMode _blendingMode;

        /// <summary>
        /// Limited to 2001 through 5000 in the UI and stored as a float; GetSettings rounds it.
        /// </summary>
        [SolvarenNumberField(Header = "Render Queue", Label = "Render Queue", DecimalsCount = 0, MinValue = 2001, MaxValue = 5000)]
        private float _renderQueue;

        [SolvarenBoolField(Header = "Always On Top", Label = "Always On Top")]
        private bool _alwaysOnTop;

        private ISolvarenUIGroup _parent;

        public SolvarenMaterialManager.Settings GetSettings(SolvarenMaterialManager.Settings original)
        {
            // Starts from original, so members this group does not edit pass through as they were.
            var settings = original;
            settings.blendingMode = _blendingMode;
            settings.renderQueue = Mathf.RoundToInt(_renderQueue);
            settings.alwaysOnTop = _alwaysOnTop;
            return settings;
        }

        public void ApplySettings(SolvarenMaterialManager.Settings value)
        {
            _blendingMode = value.blendingMode;
            // The int render queue is widened into the float field.
            _renderQueue = value.renderQueue;
            _alwaysOnTop = value.alwaysOnTop;
        }

        public void Construct(ISolvarenUIGroup parent)
        {
            _parent = parent;
        }

        public override void OnValidate()
        {
            _parent?.OnValidate();
        }
    }
}
