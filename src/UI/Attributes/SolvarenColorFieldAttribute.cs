/*
 * Builds a color control for a field marked with this attribute. The field's value, read through
 * reflection from the host group, chooses how a ColorInputContext is obtained. A listener linking
 * context and field is registered with the host. Then a ColorField is created under the container
 * root, initialised against that root and bound to the context. A null or unsupported value throws
 * before any UI object is made.
 */
using System.Reflection;
using BeatSaberMarkupLanguage.Components;
using IPA.Utilities;
using BelbeVo.Rendering;
using BelbeVo.UI.Tweaks;
using UnityEngine;
using Object = UnityEngine.Object;

namespace BelbeVo.UI.Attributes
{
    public class SolvarenColorFieldAttribute : SolvarenUIFieldAttribute
    {
        public string Header = null;
        public string Label = null;
        /// <summary>
        /// BlendingMode, Header and Label are copied only into contexts built here; a field that
        /// already holds a ColorInputContext keeps its own. A null Header or Label falls back to
        /// the field name.
        /// </summary>
        public BlendingMode BlendingMode;
        public bool AllowPreview = true;
        
        public override void CreateUIForField(ISolvarenUIContainer container, ISolvarenUIGroup host, FieldInfo fieldInfo)
        {
            GetInputContext(host, fieldInfo, out ColorInputContext context, out ISolvarenUIListener stateListener);
            host.RegisterStateListener(stateListener);
            
            ColorField field = SolvarenUIComponentV2.Instantiate<ColorField>(container.Root);
            field.ManualInit(container.Root);
            field.SetContext(context);
        }
        
        private void GetInputContext(ISolvarenUIGroup host, FieldInfo fieldInfo, out ColorInputContext context, out ISolvarenUIListener stateListener)
        {
            switch (fieldInfo.GetValue(host))
            {
                case ColorInputContext inputContext:
                    context = inputContext;
                    stateListener = new AutomaticSolvarenUIListener<Color>(host, context, fieldInfo, false, AllowPreview);
                    break;
                case IObservableValue<Color> observableValue:
                    context = new ColorInputContext(observableValue)
                    {
                        Header = Header ?? fieldInfo.Name,
                        Label = Label ?? fieldInfo.Name,
                        BlendingMode = BlendingMode
                    };
                    stateListener = new AutomaticSolvarenUIListener<Color>(host, context, fieldInfo, false, AllowPreview);
                    break;
                // A plain Color gets a new context seeded with its value on behalf of the host;
                // only this case passes true as the listener's fourth argument.
                case Color value:
                    context = new ColorInputContext()
                    {
                        Header = Header ?? fieldInfo.Name,
                        Label = Label ?? fieldInfo.Name,
                        BlendingMode = BlendingMode
                    };
                    context.SetValue(value, host);
                    stateListener = new AutomaticSolvarenUIListener<Color>(host, context, fieldInfo, true, AllowPreview);
                    break;
                case null:
                    throw new System.NullReferenceException("field value is null: " + fieldInfo.Name);
                default:
                    throw new System.Exception("Unsupported field type: " + fieldInfo.FieldType.Name);
            }
        }
    }
}
