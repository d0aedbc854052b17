/*
 * Builds a toggle control for a field marked with this attribute. The field's current value, read
 * through reflection from the host group, decides how a BoolInputContext is obtained. A listener
 * linking that context to the field is registered with the host. Then a BoolField is created under
 * the container root, initialised against that root and bound to the context. A field may hold a
 * ready context, an observable bool or a plain bool; a null or any other value throws before any
 * UI object is made.
 */
using System.Reflection;
using BeatSaberMarkupLanguage.Components;
using IPA.Utilities;
using BelbeVo.UI.Tweaks;
using UnityEngine;
using Object = UnityEngine.Object;

namespace BelbeVo.UI.Attributes
{
    public class SolvarenBoolFieldAttribute : SolvarenUIFieldAttribute
    {
        /// <summary>
        /// When left null, Header and Label both fall back to the field's name, so a field named
        /// showGrid gets the label showGrid.
        /// </summary>
        public string Header = null;
        public string Label = null;
        public bool AllowPreview = true;
        
        public override void CreateUIForField(ISolvarenUIContainer container, ISolvarenUIGroup host, FieldInfo fieldInfo)
        {
            GetInputContext(host, fieldInfo, out BoolInputContext context, out ISolvarenUIListener stateListener);
            host.RegisterStateListener(stateListener);
            
            BoolField field = SolvarenUIComponentV2.Instantiate<BoolField>(container.Root);
            field.ManualInit(container.Root);
            field.SetContext(context);
        }
        
        private void GetInputContext(ISolvarenUIGroup host, FieldInfo fieldInfo, out BoolInputContext context, out ISolvarenUIListener stateListener)
        {
            // The context case is tested before the observable case, so a field holding a
            // BoolInputContext is taken as it is, keeping its own header and label rather than the
            // attribute's.
            switch (fieldInfo.GetValue(host))
            {
                case BoolInputContext inputContext:
                    context = inputContext;
                    stateListener = new AutomaticSolvarenUIListener<bool>(host, context, fieldInfo, false, AllowPreview);
                    break;
                case IObservableValue<bool> observableValue:
                    context = new BoolInputContext(observableValue)
                    {
                        Header = Header ?? fieldInfo.Name,
                        Label = Label ?? fieldInfo.Name,
                    };
                    stateListener = new AutomaticSolvarenUIListener<bool>(host, context, fieldInfo, false, AllowPreview);
                    break;
                // A plain bool is placed in a fresh context on behalf of the host; this is the
                // only case that passes true as the listener's fourth argument.
                case bool value:
                    context = new BoolInputContext()
                    {
                        Header = Header ?? fieldInfo.Name,
                        Label = Label ?? fieldInfo.Name,
                    };
                    context.SetValue(value, host);
                    stateListener = new AutomaticSolvarenUIListener<bool>(host, context, fieldInfo, true, AllowPreview);
                    break;
                case null:
                    throw new System.NullReferenceException("field value is null: " + fieldInfo.Name);
                default:
                    throw new System.Exception("Unsupported field type: " + fieldInfo.FieldType.Name);
            }
        }
    }
}
