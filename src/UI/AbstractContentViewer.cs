/*
 * Base viewer that shows at most one child component inside ContentContainer. PresentContent
 * destroys the previous child before it instantiates and initializes a new one, and both
 * presenting and disposing call OnContentChanged so subclasses can react.
 */
using UnityEngine;

namespace BelbeVo.UI {
    public abstract class AbstractContentViewer : SolvarenUIComponentV2 {
        protected SolvarenUIComponentV2 Content { get; private set; }
        protected bool             IsEmpty { get; private set; } = true;

        protected abstract Transform ContentContainer { get; }
        
        public T PresentContent<T>() where T : SolvarenUIComponentV2 {
            DisposeContent();
            var component = Instantiate<T>(ContentContainer, true);
            component.ManualInit(ContentContainer);
            Content = component;
            IsEmpty = false;
            OnContentChanged();
            return component;
        }

        public void DisposeContent() {
            // The IsEmpty guard makes repeated calls no-ops and keeps OnContentChanged from firing
            // when nothing was shown.
            if (IsEmpty) {
                return;
            }
            // Unity's overloaded null comparison reports already destroyed objects as null, so a
            // child destroyed elsewhere is skipped here.
            if (Content != null && Content.gameObject != null) {
                Object.Destroy(Content.gameObject);
            }
            Content = null;
            IsEmpty = true;
            OnContentChanged();
        }
        
        protected virtual void OnContentChanged() {}
    }
}
