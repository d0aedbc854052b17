using UnityEngine;

namespace BelbeVo.UI
{
    /// <summary>
    /// A MonoBehaviour singleton made on first access and kept across scenes.
    /// </summary>
    public abstract class PepegaSingletonFix<T> : MonoBehaviour where T : MonoBehaviour
    {
        private static T? _instance;

        public static T instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new GameObject(typeof(T).Name).AddComponent<T>();
                    DontDestroyOnLoad(_instance.gameObject);
                }

                return _instance;
            }
        }
    }
}
