using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using BeatSaberMarkupLanguage;
using BeatSaberMarkupLanguage.Attributes;
using UnityEngine;

namespace BelbeVo.UI
{
    /// <summary>
    /// A piece of UI built from its own markup: the [ViewDefinition] of its type or of a base type,
    /// else the embedded view named after the type (or a base type). Awake runs before the markup is
    /// parsed, and the object stays inactive until it is. Hosted children (components held in
    /// [UIValue] members) are parsed when the parent's markup places them, before the parent's
    /// OnInitialize.
    /// </summary>
    public abstract class SolvarenUIComponentV2 : MonoBehaviour, INotifyPropertyChanged
    {
        private bool _parseStarted;

        public event PropertyChangedEventHandler PropertyChanged;

        protected bool IsParsed { get; private set; }

        /// <summary>
        /// The node holding this component's markup. A parent's markup places a hosted child with
        /// macro.reparent on it, which parses a lazily instantiated child first.
        /// </summary>
        [UIValue("RootNode")]
        protected Transform RootNode
        {
            get
            {
                Parse();
                return transform;
            }
        }

        /// <summary>
        /// A lazily instantiated component is parsed only when a parent's markup places it or
        /// ManualInit runs.
        /// </summary>
        public static T Instantiate<T>(Transform parent, bool lazyInstantiation = false) where T : SolvarenUIComponentV2
        {
            // Awake runs while the new object is an active root; then it is hidden until parsed.
            var gameObject = new GameObject(typeof(T).Name, typeof(RectTransform));
            var component = gameObject.AddComponent<T>();
            gameObject.SetActive(false);
            gameObject.transform.SetParent(parent, false);
            if (!lazyInstantiation)
            {
                component.Parse();
            }
            return component;
        }

        /// <summary>
        /// For components that no parent markup hosts: places the component under rootNode and
        /// parses it if it is not parsed yet.
        /// </summary>
        public void ManualInit(Transform rootNode)
        {
            transform.SetParent(rootNode, false);
            Parse();
        }

        protected virtual void OnInitialize() {}

        protected virtual void OnDispose() {}

        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void Parse()
        {
            if (_parseStarted)
            {
                return;
            }

            _parseStarted = true;
            string view = Utilities.GetResourceContent(GetType().Assembly, FindView(GetType()));
            BSMLParser.instance.Parse(view, gameObject, this);
            IsParsed = true;
            // Shown before OnInitialize, so a component that hides itself there stays hidden.
            gameObject.SetActive(true);
            OnInitialize();
        }

        private void OnDestroy()
        {
            if (IsParsed)
            {
                OnDispose();
            }
        }

        private static string FindView(Type type)
        {
            string[] resources = type.Assembly.GetManifestResourceNames();
            for (; type != typeof(SolvarenUIComponentV2); type = type.BaseType!)
            {
                var viewDefinition = type.GetCustomAttribute<ViewDefinitionAttribute>();
                if (viewDefinition != null)
                {
                    return viewDefinition.Definition;
                }

                // A generic base type's name carries its arity after a backtick.
                string suffix = "." + type.Name.Split('`')[0] + ".bsml";
                string? resource = resources.FirstOrDefault(name => name.EndsWith(suffix));
                if (resource != null)
                {
                    return resource;
                }
            }

            throw new InvalidOperationException("No view for " + type.Name);
        }
    }
}
