/*
 * A content viewer that shows its empty-state message exactly while it has no content, rechecked
 * on every content change.
 */
using BeatSaberMarkupLanguage.Attributes;
using JetBrains.Annotations;
using UnityEngine;

namespace BelbeVo.UI
{
    public class PreviewPanel : AbstractContentViewer
    {
        [UIComponent("MainContentContainer"), UsedImplicitly]
        private Transform _contentContainer = null!;

        [UIObject("EmptyMessage"), UsedImplicitly]
        private GameObject _emptyMessage = null!;
        protected override Transform ContentContainer => _contentContainer;

        protected override void OnContentChanged()
        {
            _emptyMessage.SetActive(IsEmpty);
        }
    }
}
