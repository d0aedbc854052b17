/*
 * Works as a toggle built on an inner IconButton, which is made lazily and parsed when the
 * toggle's markup places it. The toggle listens to its bool context only once it is parsed and a
 * context is set, whichever of the two happens first. It stops listening on dispose or when the
 * context is replaced.
 */
using BeatSaberMarkupLanguage.Attributes;
using JetBrains.Annotations;
using UnityEngine;

namespace BelbeVo.UI
{
    /// <summary>
    /// An icon button that flips a bool context when clicked and shows its value by icon or by
    /// colour.
    /// </summary>
    public class IconToggle : SolvarenUIComponentV2
    {
        [UIValue("Button"), UsedImplicitly]
        private IconButton _button = null!;

        private BoolInputContext? _context;
        private Sprite? _trueIcon;
        private Sprite? _falseIcon;
        private Color? _trueColor;
        private Color? _falseColor;

        public Vector2 Size
        {
            set => _button.SetSize(value);
        }

        public string HoverHint
        {
            set => _button.HoverHint = value;
        }

        private void Awake()
        {
            _button = Instantiate<IconButton>(transform, true);
            // The click handler is attached before parsing; with no context set, a click does
            // nothing.
            _button.OnClick += OnClick;
        }

        protected override void OnInitialize()
        {
            Subscribe();
        }

        protected override void OnDispose()
        {
            Unsubscribe();
        }

        public void SetContext(BoolInputContext context)
        {
            // The old context is released first so it stops calling this toggle; the new one is
            // then listened to and drawn, if the toggle is parsed.
            Unsubscribe();
            _context = context;
            Subscribe();
        }

        public void SetValues(Sprite whenTrue, Sprite whenFalse)
        {
            _trueIcon = whenTrue;
            _falseIcon = whenFalse;
            UpdateVisuals();
        }

        public void SetValues(Sprite icon, Color whenTrue, Color whenFalse)
        {
            // Both states share one icon and differ by colour; once this overload has run,
            // _trueColor has a value and UpdateVisuals tints the button too.
            _trueIcon = _falseIcon = icon;
            _trueColor = whenTrue;
            _falseColor = whenFalse;
            UpdateVisuals();
        }

        private void Subscribe()
        {
            // Before parsing, the inner button has no markup yet; OnInitialize calls Subscribe
            // again, so a context set early is picked up then.
            if (!IsParsed || _context == null)
            {
                return;
            }

            _context.AddStateListener(OnValueChanged, this);
            UpdateVisuals();
        }

        private void Unsubscribe()
        {
            if (!IsParsed || _context == null)
            {
                return;
            }

            _context.RemoveStateListener(OnValueChanged);
        }

        /// <summary>
        /// The one-argument SetValue gives the context as the source, so this toggle hears its own
        /// change as well.
        /// </summary>
        private void OnClick()
        {
            _context?.SetValue(!_context.Value);
        }

        private void OnValueChanged(bool value, ObservableValueState state)
        {
            UpdateVisuals();
        }

        private void UpdateVisuals()
        {
            if (!IsParsed || _context == null)
            {
                return;
            }

            bool value = _context.Value;
            _button.SetIcon(value ? _trueIcon! : _falseIcon!);
            // Colour is applied only after the colour overload of SetValues has run; with
            // icon-only values the button's colour is left as it is.
            if (_trueColor.HasValue)
            {
                _button.SetColor(value ? _trueColor.Value : _falseColor!.Value);
            }
        }
    }
}
