// Stand-in for HMUI's ImageView: the game's image, with the skew its shader would draw it with.
using UnityEngine.UI;

namespace HMUI
{
    public class ImageView : Image
    {
        public float _skew;
    }
}
