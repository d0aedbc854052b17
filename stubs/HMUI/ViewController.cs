// Stand-in for HMUI's ViewController: activating it (as a screen does when it is presented) shows its
// object and calls DidActivate, with firstActivation true only the first time.
using UnityEngine;

namespace HMUI
{
    public class ViewController : MonoBehaviour
    {
        public enum AnimationType
        {
            In,
            Out,
            None
        }

        private bool _wasActivatedBefore;

        public bool isActivated { get; private set; }

        public void __Activate(bool addedToHierarchy, bool screenSystemEnabling)
        {
            gameObject.SetActive(true);
            isActivated = true;
            var firstActivation = !_wasActivatedBefore;
            _wasActivatedBefore = true;
            DidActivate(firstActivation, addedToHierarchy, screenSystemEnabling);
        }

        protected virtual void DidActivate(bool firstActivation, bool addedToHierarchy, bool screenSystemEnabling) {}

        protected virtual void OnDestroy() {}
    }
}
