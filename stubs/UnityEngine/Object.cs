// Stand-in for UnityEngine.Object: names, the engine's "destroyed equals null" rule, deferred Destroy,
// Instantiate (cloning a GameObject hierarchy and its serialized fields) and the object queries.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private string _name = string.Empty;

        internal bool IsDestroyed { get; private set; }

        public virtual string name
        {
            get => _name;
            set => _name = value;
        }

        public static bool operator ==(Object x, Object y)
        {
            var xNull = x is null || x.IsDestroyed;
            var yNull = y is null || y.IsDestroyed;
            if (xNull || yNull) return xNull && yNull;
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) => !(x == y);

        public static implicit operator bool(Object exists) => exists != null;

        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsDestroyed;
        public override int GetHashCode() => base.GetHashCode();
        /// <summary>
        /// Uses the short type name, giving "Cube (GameObject)", where Unity prints the full name,
        /// as in "Cube (UnityEngine.GameObject)".
        /// </summary>
        public override string ToString() => $"{name} ({GetType().Name})";

        public static void Destroy(Object obj) => EngineLoop.QueueDestroy(obj);

        public static void DestroyImmediate(Object obj)
        {
            if (obj != null) obj.DestroyNow();
        }

        internal virtual void DestroyNow()
        {
            IsDestroyed = true;
        }

        public static void DontDestroyOnLoad(Object target)
        {
            var gameObject = target as GameObject ?? (target as Component)?.gameObject;
            if (gameObject != null) gameObject.transform.root.gameObject.MoveToScene(EngineLoop.DontDestroyOnLoadScene);
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null, false);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Clone(original, parent, false);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object =>
            (T)Clone(original, parent, worldPositionStays);

        /// <summary>
        /// Assets other than GameObjects and components are copied by their own CloneAsset.
        /// </summary>
        internal virtual Object CloneAsset()
        {
            var copy = (Object)MemberwiseClone();
            copy.name = name + "(Clone)";
            return copy;
        }

        private static Object Clone(Object original, Transform parent, bool worldPositionStays)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            var gameObject = original as GameObject ?? (original as Component)?.gameObject;
            if (gameObject == null) return original.CloneAsset();

            var map = new Dictionary<Object, Object>();
            var root = gameObject.CloneShell(map);
            foreach (var pair in map)
            {
                if (pair.Key is Component source && !(source is Transform))
                    CopySerializedFields(source, (Component)pair.Value, map);
            }

            root.name = gameObject.name + "(Clone)";
            root.transform.SetParent(parent, worldPositionStays);
            root.SetActive(gameObject.activeSelf);
            return map[original];
        }

        private static void CopySerializedFields(Component source, Component target, Dictionary<Object, Object> map)
        {
            for (var type = source.GetType(); type != null && type != typeof(MonoBehaviour) && type != typeof(Behaviour) && type != typeof(Component); type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!IsSerialized(field)) continue;
                    field.SetValue(target, Remap(field.GetValue(source), map));
                }
            }
        }

        internal static bool IsSerialized(FieldInfo field) =>
            !field.IsInitOnly && !field.IsNotSerialized && (field.IsPublic || field.IsDefined(typeof(SerializeField), true));

        private static object Remap(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case Object unityObject:
                    return map.TryGetValue(unityObject, out var mapped) ? mapped : unityObject;
                case Array array:
                    var arrayCopy = (Array)array.Clone();
                    for (var i = 0; i < arrayCopy.Length; i++) arrayCopy.SetValue(Remap(arrayCopy.GetValue(i), map), i);
                    return arrayCopy;
                case IList list when value.GetType().IsGenericType:
                    var listCopy = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var item in list) listCopy.Add(Remap(item, map));
                    return listCopy;
                // Values of any other type are shared by reference with the original. A
                // serializable class, a dictionary or a delegate in a copied field is therefore
                // the same instance in the original and the clone. Unity copies serializable
                // classes by value and leaves fields of types it can't serialize at their initial
                // values.
                default:
                    return value;
            }
        }

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();

        /// <summary>
        /// Objects in the loaded scenes, the inactive ones only when asked for, as the engine does.
        /// </summary>
        public static T[] FindObjectsOfType<T>(bool includeInactive = false) where T : Object
        {
            var result = new List<T>();
            foreach (var gameObject in EngineLoop.LiveGameObjects())
            {
                if (!includeInactive && !gameObject.activeInHierarchy) continue;
                if (gameObject is T t) result.Add(t);
                result.AddRange(gameObject.GetComponents<Component>().OfType<T>());
            }
            return result.ToArray();
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute {}
}
