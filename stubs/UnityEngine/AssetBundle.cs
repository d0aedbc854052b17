// Stand-in for UnityEngine.AssetBundle over the project's placeholder bytes. LoadAsset<T> gives a blank T
// whose serialized Unity-object fields hold blank objects of their declared types: a material, a small
// transparent texture, a sprite, a compute shader, or, for a component type, an inactive prefab object
// carrying that component (and its required ones), filled the same way, with Transform fields as children
// and a blank material on its renderers.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public sealed class AssetBundle : Object
    {
        private readonly Dictionary<string, Object> _loaded = new Dictionary<string, Object>();

        public static AssetBundle LoadFromMemory(byte[] binary) =>
            binary == null || binary.Length == 0 ? null : new AssetBundle { name = "placeholder" };

        public T LoadAsset<T>(string name) where T : Object
        {
            if (!_loaded.TryGetValue(name, out var asset))
            {
                _loaded[name] = asset = CreateBlank(typeof(T), name, null);
            }
            return (T)asset;
        }

        private static Object CreateBlank(Type type, string name, GameObject owner)
        {
            if (type == typeof(Texture2D) || type == typeof(Texture)) return BlankTexture(name);
            if (type == typeof(Sprite)) return Sprite.Create(BlankTexture(name), new Rect(0f, 0f, 4f, 4f), new Vector2(0.5f, 0.5f));
            if (type == typeof(Material)) return new Material(new Shader { name = name }) { name = name };
            if (type == typeof(GameObject)) return GameObject.CreateAsset(name);
            if (typeof(Transform).IsAssignableFrom(type))
            {
                var child = new GameObject(name);
                child.transform.SetParent(owner.transform, false);
                return child.transform;
            }
            if (typeof(Component).IsAssignableFrom(type))
            {
                var prefab = GameObject.CreateAsset(name);
                var component = prefab.AddComponent(type);
                foreach (var behaviour in prefab.GetComponents<Component>()) Fill(behaviour, prefab);
                foreach (var renderer in prefab.GetComponents<Renderer>()) renderer.sharedMaterial = new Material(new Shader { name = name }) { name = name };
                return component;
            }

            var asset = type.IsSubclassOf(typeof(ScriptableObject))
                ? ScriptableObject.CreateInstance(type)
                : (Object)Activator.CreateInstance(type, true);
            asset.name = name;
            Fill(asset, owner);
            return asset;
        }

        private static void Fill(Object target, GameObject owner)
        {
            if (target is Transform) return;
            for (var type = target.GetType(); type != null && type.Assembly != typeof(Object).Assembly; type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!IsSerialized(field) || !typeof(Object).IsAssignableFrom(field.FieldType)) continue;
                    field.SetValue(target, CreateBlank(field.FieldType, field.Name, owner));
                }
            }
        }

        private static Texture2D BlankTexture(string name)
        {
            var texture = new Texture2D(4, 4) { name = name };
            texture.SetPixels(new Color[16]);
            texture.Apply();
            return texture;
        }
    }
}
