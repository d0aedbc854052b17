// Stand-in for UnityEngine.GameObject: components (with [RequireComponent]), layer, activation with the
// engine's Awake/OnEnable/OnDisable rules, and the component queries.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        private readonly List<Component> _components = new List<Component>();
        private Scene _scene;

        /// <summary>
        /// Stand-in only: an asset (a prefab in a bundle) never runs; its clones do.
        /// </summary>
        internal bool IsAsset { get; private set; }

        public GameObject() : this("New Game Object") {}

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            var transformType = components.FirstOrDefault(typeof(Transform).IsAssignableFrom) ?? typeof(Transform);
            transform = (Transform)Activator.CreateInstance(transformType, true);
            transform.gameObject = this;
            _components.Add(transform);
            _scene = EngineLoop.ActiveScene;
            EngineLoop.Register(this);
            foreach (var type in components)
            {
                if (!typeof(Transform).IsAssignableFrom(type)) AddComponent(type);
            }
        }

        internal static GameObject CreateAsset(string name)
        {
            var gameObject = new GameObject(name) { IsAsset = true };
            EngineLoop.Unregister(gameObject);
            return gameObject;
        }

        public Transform transform { get; private set; }
        /// <summary>
        /// Any int is stored as the layer here; Unity accepts only layers 0 to 31 and reports an
        /// error for others.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// Any string is accepted as a tag in this stub, unlike Unity, which throws for a tag not
        /// defined in the project's tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public bool activeSelf { get; private set; } = true;

        public bool activeInHierarchy
        {
            get
            {
                if (IsDestroyed || !activeSelf) return false;
                var parent = transform.parent;
                return parent == null ? !transform.root.gameObject.IsAsset : parent.gameObject.activeInHierarchy;
            }
        }

        public Scene scene => transform.root.gameObject._scene;

        internal void MoveToScene(Scene scene)
        {
            _scene = scene;
        }

        public void SetActive(bool value)
        {
            if (activeSelf == value) return;
            var before = activeInHierarchy;
            activeSelf = value;
            if (before != activeInHierarchy) PropagateActive(!before);
        }

        /// <summary>
        /// Runs the activation messages on this object and the active children below it.
        /// </summary>
        internal void PropagateActive(bool active)
        {
            foreach (var behaviour in _components.OfType<Behaviour>().ToArray())
            {
                if (active) behaviour.OnBecameActive();
                else behaviour.OnBecameInactive();
            }
            foreach (var child in transform.Children.ToArray())
            {
                if (child.gameObject.activeSelf) child.gameObject.PropagateActive(active);
            }
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                if (componentType.IsInstanceOfType(transform)) return transform;
                transform = transform.ReplaceWith((Transform)Activator.CreateInstance(componentType, true));
                _components[0] = transform;
                return transform;
            }

            foreach (RequireComponent requirement in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (var required in new[] { requirement.m_Type0, requirement.m_Type1, requirement.m_Type2 })
                {
                    if (required != null && GetComponent(required) == null) AddComponent(required);
                }
            }

            var component = (Component)Activator.CreateInstance(componentType, true);
            component.gameObject = this;
            _components.Add(component);
            if (component is Behaviour behaviour)
            {
                EngineLoop.Register(behaviour);
                if (activeInHierarchy) behaviour.OnBecameActive();
            }
            return component;
        }

        internal void RemoveComponent(Component component)
        {
            _components.Remove(component);
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(Type type) => _components.FirstOrDefault(c => !c.IsDestroyed && type.IsInstanceOfType(c));

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T[] GetComponents<T>() => _components.Where(c => !c.IsDestroyed).OfType<T>().ToArray();

        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var result = new List<T>();
            CollectInChildren(result, includeInactive);
            return result.ToArray();
        }

        private void CollectInChildren<T>(List<T> result, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return;
            result.AddRange(GetComponents<T>());
            foreach (var child in transform.Children) child.gameObject.CollectInChildren(result, includeInactive);
        }

        /// <summary>
        /// The walk up the parents finds components on inactive objects too, unlike Unity, whose
        /// GetComponentInParent skips inactive GameObjects by default.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            for (var current = transform; current != null; current = current.parent)
            {
                var component = current.gameObject.GetComponent<T>();
                if (component != null) return component;
            }
            return default;
        }

        internal override void DestroyNow()
        {
            if (IsDestroyed) return;
            if (activeInHierarchy) PropagateActive(false);
            DestroyHierarchy();
            transform.DetachFromParent();
        }

        private void DestroyHierarchy()
        {
            foreach (var child in transform.Children.ToArray()) child.gameObject.DestroyHierarchy();
            foreach (var component in _components.ToArray()) component.DestroyComponent();
            base.DestroyNow();
            EngineLoop.Unregister(this);
        }

        /// <summary>
        /// A copy of this hierarchy whose root is inactive and unparented, with no field copied yet.
        /// </summary>
        internal GameObject CloneShell(Dictionary<Object, Object> map)
        {
            var clone = new GameObject(name) { layer = layer, tag = tag };
            clone.activeSelf = false;
            map[this] = clone;
            clone.transform = clone.transform.ReplaceWith((Transform)Activator.CreateInstance(transform.GetType(), true));
            clone._components[0] = clone.transform;
            clone.transform.CopyLocalValuesFrom(transform);
            map[transform] = clone.transform;
            foreach (var component in _components.Skip(1))
            {
                var copy = (Component)Activator.CreateInstance(component.GetType(), true);
                copy.gameObject = clone;
                if (component is Behaviour behaviour) ((Behaviour)copy).enabled = behaviour.enabled;
                clone._components.Add(copy);
                if (copy is Behaviour copyBehaviour) EngineLoop.Register(copyBehaviour);
                map[component] = copy;
            }
            foreach (var child in transform.Children)
            {
                var childClone = child.gameObject.CloneShell(map);
                childClone.activeSelf = child.gameObject.activeSelf;
                childClone.transform.SetParent(clone.transform, false);
            }
            return clone;
        }
    }
}
