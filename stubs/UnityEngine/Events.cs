// Stand-in for UnityEngine.Events' UnityEvent: listeners run in the order they were added (the
// UnityAction delegates are in SceneManagement.cs).
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public class UnityEvent
    {
        private readonly List<UnityAction> _listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => _listeners.Add(call);

        public void Invoke()
        {
            foreach (var listener in _listeners.ToArray()) listener();
        }
    }
}
