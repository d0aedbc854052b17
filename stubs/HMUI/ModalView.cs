// Stand-in for HMUI's ModalView: showing it shows its object, hiding it hides it.
using UnityEngine;

namespace HMUI
{
    public class ModalView : MonoBehaviour
    {
        public void Show(bool animated) => gameObject.SetActive(true);

        public void Hide(bool animated) => gameObject.SetActive(false);
    }
}
