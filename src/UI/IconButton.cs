/*
 * Clickable icon built on a BSML ClickableImage with a glow material. Selection, interactability
 * and the configured colours choose the image's default and highlight colours. A
 * SmoothHoverController added to the image reports hover progress, which scales the icon between
 * 0.8 and 1.0. Setters store their config and apply it only once parsed, and OnInitialize applies
 * the stored colours and size, so they can be called before the view exists. Clicks raise OnClick.
 */
using BeatSaberMarkupLanguage.Attributes;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace BelbeVo.UI
{
    public class IconButton : SolvarenUIComponentV2
    {
        // BSML
        [UIComponent("ImageComponent"), UsedImplicitly]
        private BeatSaberMarkupLanguage.Components.ClickableImage _imageComponent;
        /// <summary>
        /// Taken from the image's GameObject; its preferred width and height set the icon's layout
        /// size.
        /// </summary>
        private LayoutElement _layoutElement;
        
        
        // Flags
        private bool _selected = false;
        private float _hoverProgress = 0.0f;


        // Config
        private Vector2 _size = new Vector2(6.0f, 6.0f);
        private string _hoverHint = string.Empty;
        private bool _interactable = true;
        private Color _defaultColor = new Color(0.6f, 0.6f, 0.6f, 0.5f);
        private Color _highlightColor = new Color(1.0f, 1.0f, 1.0f, 0.5f);
        private Color _selectedColor = new Color(1.0f, 1.0f, 1.0f, 0.5f);
        
        /// <summary>
        /// Shared by all buttons; while not interactable it replaces both default and highlight
        /// colours.
        /// </summary>
        private static readonly Color InactiveColor = new Color(0.3f, 0.3f, 0.3f, 0.5f);

        protected override void OnInitialize()
        {
            _imageComponent.material = BundleLoader.Materials.uiAdditiveGlowMaterial;
            // The hover controller is added at runtime and feeds HandleHoverStateChanged.
            _imageComponent.gameObject.AddComponent<SmoothHoverController>().AddStateListener(HandleHoverStateChanged);
            _layoutElement = _imageComponent.gameObject.GetComponent<LayoutElement>();
            UpdateColors();
            UpdateSize();
        }
        public void SetSize(Vector2 value) {
            _size = value;
            UpdateSize();
        }
        
        private void UpdateSize() {
            if (!IsParsed) {
                return;
            }
            _layoutElement.preferredWidth = _size.x;
            _layoutElement.preferredHeight = _size.y;
        }
        
        [UIValue("HoverHint"), UsedImplicitly]
        public string HoverHint {
            get => _hoverHint;
            set {
                // Equal values return early so BSML is not notified without a change.
                if (string.Equals(_hoverHint, value)) {
                    return;
                }
                _hoverHint = value;
                NotifyPropertyChanged(nameof(HoverHint));
            }
        }

        public event System.Action OnClick;
        public void SetIcon(Sprite sprite) {
            _imageComponent.sprite = sprite;
        }
        public void SetColor(Color color) {
            // One colour is used for default, highlight and selected states.
            SetColors(color, color, color);
        }
        public void SetColors(Color defaultColor, Color highlightColor, Color selectedColor) {
            _defaultColor    = defaultColor;
            _highlightColor  = highlightColor;
            _selectedColor   = selectedColor;
            UpdateColors();
        }
        public void SetSelected(bool selected) {
            if (Equals(_selected, selected)) {
                return;
            }
            _selected = selected;
            UpdateColors();
            UpdateScale();
        }
        
        public void SetInteractable(bool interactable)
        {
            if (Equals(_interactable, interactable)) {
                return;
            }
            _interactable = interactable;
            // Turning raycastTarget off keeps clicks and hover from reaching the image.
            _imageComponent.raycastTarget = interactable;
            UpdateColors();
            UpdateScale();
        }

        private void UpdateColors()
        {
            if (!IsParsed) {
                return;
            }
            if (_interactable) {
                // While selected, both default and highlight use the selected colour, so hovering
                // does not change it.
                _imageComponent.DefaultColor   = _selected ? _selectedColor : _defaultColor;
                _imageComponent.HighlightColor = _selected ? _selectedColor : _highlightColor;
            }
            else {
                _imageComponent.DefaultColor = InactiveColor;
                _imageComponent.HighlightColor = InactiveColor;
            }
        }

        private void UpdateScale() {
            if (!IsParsed) {
                return;
            }
            // Example: interactable with hover progress 0.5 gives 0.8 + 0.2 × 0.5 = 0.9; a
            // non-interactable icon stays at 0.8 whatever the hover.
            var scaleMultiplier = 0.8f;
            if (_interactable) {
                scaleMultiplier += 0.2f * _hoverProgress;
            }
            _imageComponent.transform.localScale = new Vector3(scaleMultiplier, scaleMultiplier, scaleMultiplier);
        }

        [UIAction("OnClickEvent"), UsedImplicitly]
        private void OnClickEvent() {
            OnClick?.Invoke();
        }

        /// <summary>
        /// The first argument is ignored; only the progress affects the scale.
        /// </summary>
        private void HandleHoverStateChanged(bool _, float progress) {
            _hoverProgress = progress;
            UpdateScale();
        }
    }
}
