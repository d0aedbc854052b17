// Stand-in for UnityEngine.UI's graphics: a colour, a material, a sprite and whether pointer rays stop
// on it. Nothing is drawn.
namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        [SerializeField] private Color _color = Color.white;
        [SerializeField] private Material _material;
        [SerializeField] private bool _raycastTarget = true;

        public Color color
        {
            get => _color;
            set => _color = value;
        }

        public Material material
        {
            get => _material;
            set => _material = value;
        }

        public bool raycastTarget
        {
            get => _raycastTarget;
            set => _raycastTarget = value;
        }
    }

    public class MaskableGraphic : Graphic {}

    public class Image : MaskableGraphic
    {
        [SerializeField] private Sprite _sprite;

        public Sprite sprite
        {
            get => _sprite;
            set => _sprite = value;
        }
    }
}
