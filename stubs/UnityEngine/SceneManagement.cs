// Stand-in for UnityEngine.SceneManagement: scenes are names with handles; EngineLoop.LoadScene swaps them.
using System;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public readonly struct Scene : IEquatable<Scene>
    {
        private readonly int _handle;

        internal Scene(int handle, string name)
        {
            _handle = handle;
            this.name = name;
        }

        public string name { get; }
        public GameObject[] GetRootGameObjects() => EngineLoop.RootsOf(this);

        public bool Equals(Scene other) => _handle == other._handle;
        public override bool Equals(object obj) => obj is Scene other && Equals(other);
        public override int GetHashCode() => _handle;
        public static bool operator ==(Scene a, Scene b) => a.Equals(b);
        public static bool operator !=(Scene a, Scene b) => !a.Equals(b);
    }

    public static class SceneManager
    {
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        public static Scene GetActiveScene() => EngineLoop.ActiveScene;

        internal static void RaiseActiveSceneChanged(Scene previous, Scene next) => activeSceneChanged?.Invoke(previous, next);
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
}
