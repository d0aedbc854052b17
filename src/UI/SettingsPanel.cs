/*
 * A scrollable content viewer that, after each content change that leaves it non-empty while
 * active, resizes its scroll view to the content and scrolls back to the top. The resize waits a
 * frame through a countdown run in Update.
 */
using BeatSaberMarkupLanguage.Attributes;
using HMUI;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace BelbeVo.UI
{
    public class SettingsPanel : AbstractContentViewer
    {
        [UIComponent("MainContentContainer"), UsedImplicitly]
        private Transform _contentContainer = null!;
        [UIComponent("MainContentContainer"), UsedImplicitly]
        private HorizontalLayoutGroup _contentLayoutGroup = null!;
        [UIComponent("ScrollView"), UsedImplicitly]
        private ScrollView _scrollView = null!;
        
        private int _counter;

        protected override Transform ContentContainer => _contentContainer;

        protected override void OnInitialize()
        {
            base.OnInitialize();
            
            UIUtils.InitializeScrollView(_scrollView);
        }
        
        protected override void OnContentChanged()
        {
            if (!isActiveAndEnabled || IsEmpty)
            {
                return;
            }
            
            // Counter 2 means Update skips the next frame (2 to 1) and applies on the one after (1
            // to 0), so the layout has a frame to compute preferredHeight.
            _counter = 2;
        }

        private void Update()
        {
            // After firing, the counter keeps going negative each frame and does not reach zero
            // again until OnContentChanged resets it.
            if (--_counter != 0)
            {
                return;
            }
            
            _scrollView.SetContentSize(_contentLayoutGroup.preferredHeight);
            _scrollView.ScrollTo(0f, false);
        }
    }
}
