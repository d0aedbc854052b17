// Stand-in for Zenject's DiContainer: bindings by contract type, resolved here or in the parent
// container, and constructor, field and method injection ([Inject], [InjectOptional], private members
// of base classes included).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Zenject
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Method | AttributeTargets.Constructor)]
    public sealed class InjectAttribute : Attribute {}

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class InjectOptionalAttribute : Attribute {}

    public class ZenjectException : Exception
    {
        public ZenjectException(string message) : base(message) {}
    }

    public class DiContainer
    {
        private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        private readonly DiContainer _parent;
        private readonly List<Binding> _bindings = new List<Binding>();
        private readonly Dictionary<Type, int> _executionOrders = new Dictionary<Type, int>();

        public DiContainer(DiContainer parentContainer = null)
        {
            _parent = parentContainer;
        }

        /// <summary>
        /// The game objects that bindings and InstantiatePrefab make go under it (the context's object).
        /// </summary>
        public Transform DefaultParent { get; set; }

        public FromBinder Bind<TContract>() => AddBinding(typeof(TContract), typeof(TContract));

        public FromBinder BindInterfacesAndSelfTo<T>() => AddBinding(typeof(T), typeof(T).GetInterfaces().Append(typeof(T)).ToArray());

        /// <summary>
        /// Orders T among the initializables, tickables and disposables; unordered ones are 0.
        /// </summary>
        public void BindExecutionOrder<T>(int order) => _executionOrders[typeof(T)] = order;

        private FromBinder AddBinding(Type concreteType, params Type[] contractTypes)
        {
            var binding = new Binding(concreteType, contractTypes);
            _bindings.Add(binding);
            return new FromBinder(binding);
        }

        public T Resolve<T>() => (T)Resolve(typeof(T));

        public object Resolve(Type contractType) =>
            TryResolve(contractType) ?? throw new ZenjectException($"Unable to resolve '{contractType.Name}'.");

        public T TryResolve<T>() where T : class => (T)TryResolve(typeof(T));

        public object TryResolve(Type contractType)
        {
            if (contractType == typeof(DiContainer)) return this;
            var binding = _bindings.FirstOrDefault(b => b.ContractTypes.Contains(contractType));
            return binding != null ? binding.GetInstance(this) : _parent?.TryResolve(contractType);
        }

        /// <summary>
        /// The instances of every binding in this container (not the parent) that has the contract.
        /// </summary>
        internal List<T> ResolveAllLocal<T>() =>
            _bindings.Where(b => b.ContractTypes.Contains(typeof(T))).Select(b => (T)b.GetInstance(this)).Distinct().ToList();

        internal void ResolveNonLazy()
        {
            foreach (var binding in _bindings.Where(b => b.NonLazy).ToList()) binding.GetInstance(this);
        }

        internal int ExecutionOrderOf(object instance) =>
            _executionOrders.TryGetValue(instance.GetType(), out var order) ? order : 0;

        public T Instantiate<T>() => (T)Instantiate(typeof(T));

        /// <summary>
        /// Calls the [Inject] constructor, or else the one with the most parameters, then injects.
        /// </summary>
        public object Instantiate(Type type)
        {
            var constructor = type.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .OrderByDescending(c => c.IsDefined(typeof(InjectAttribute)))
                .ThenByDescending(c => c.IsPublic)
                .ThenByDescending(c => c.GetParameters().Length)
                .First();
            var instance = constructor.Invoke(constructor.GetParameters().Select(p => Resolve(p.ParameterType)).ToArray());
            Inject(instance);
            return instance;
        }

        /// <summary>
        /// Clones the prefab inactive, injects every MonoBehaviour of the copy, then activates it, so
        /// Awake already sees the injected members.
        /// </summary>
        public GameObject InstantiatePrefab(Object prefab)
        {
            var prefabObject = prefab as GameObject ?? ((Component)prefab).gameObject;
            var wasActive = prefabObject.activeSelf;
            prefabObject.SetActive(false);
            var gameObject = Object.Instantiate(prefabObject, DefaultParent);
            prefabObject.SetActive(wasActive);
            foreach (var component in gameObject.GetComponentsInChildren<MonoBehaviour>(true)) Inject(component);
            gameObject.SetActive(wasActive);
            return gameObject;
        }

        /// <summary>
        /// Fields first, then methods, base classes before derived ones.
        /// </summary>
        public void Inject(object injectable)
        {
            var types = new List<Type>();
            for (var type = injectable.GetType(); type != null; type = type.BaseType) types.Insert(0, type);

            foreach (var type in types)
            {
                foreach (var field in type.GetFields(Members))
                {
                    if (field.IsDefined(typeof(InjectAttribute)))
                    {
                        field.SetValue(injectable, Resolve(field.FieldType));
                    }
                    else if (field.IsDefined(typeof(InjectOptionalAttribute)))
                    {
                        var value = TryResolve(field.FieldType);
                        if (value != null) field.SetValue(injectable, value);
                    }
                }
            }

            foreach (var type in types)
            {
                foreach (var method in type.GetMethods(Members).Where(m => m.IsDefined(typeof(InjectAttribute))))
                    method.Invoke(injectable, method.GetParameters().Select(p => Resolve(p.ParameterType)).ToArray());
            }
        }
    }

    internal sealed class Binding
    {
        private object _instance;

        internal Binding(Type concreteType, Type[] contractTypes)
        {
            ConcreteType = concreteType;
            ContractTypes = contractTypes;
            Create = container => container.Instantiate(concreteType);
        }

        internal Type ConcreteType { get; }
        internal Type[] ContractTypes { get; }
        internal Func<DiContainer, object> Create { get; set; }
        internal bool Single { get; set; }
        internal bool NonLazy { get; set; }

        internal object GetInstance(DiContainer container)
        {
            if (Single && _instance != null) return _instance;
            var instance = Create(container);
            if (Single) _instance = instance;
            return instance;
        }
    }

    public class NonLazyBinder
    {
        internal NonLazyBinder(Binding binding)
        {
            Binding = binding;
        }

        internal Binding Binding { get; }

        /// <summary>
        /// The context resolves the binding once everything is installed.
        /// </summary>
        public void NonLazy() => Binding.NonLazy = true;
    }

    public class ScopeNonLazyBinder : NonLazyBinder
    {
        internal ScopeNonLazyBinder(Binding binding) : base(binding) {}

        public NonLazyBinder AsSingle()
        {
            Binding.Single = true;
            return this;
        }
    }

    /// <summary>
    /// With no From call, the concrete type is built through Instantiate; with no AsSingle, every
    /// resolve builds a new instance.
    /// </summary>
    public class FromBinder : ScopeNonLazyBinder
    {
        internal FromBinder(Binding binding) : base(binding) {}

        public ScopeNonLazyBinder FromInstance(object instance)
        {
            Binding.Create = _ => instance;
            return this;
        }

        /// <summary>
        /// A new game object named after the type, under the container's default parent; the
        /// component is injected before the object is activated.
        /// </summary>
        public ScopeNonLazyBinder FromNewComponentOnNewGameObject()
        {
            Binding.Create = container =>
            {
                var gameObject = new GameObject(Binding.ConcreteType.Name);
                gameObject.SetActive(false);
                gameObject.transform.SetParent(container.DefaultParent, false);
                var component = gameObject.AddComponent(Binding.ConcreteType);
                container.Inject(component);
                gameObject.SetActive(true);
                return component;
            };
            return this;
        }

        /// <summary>
        /// The component goes on the context's own object (the container's default parent).
        /// </summary>
        public ScopeNonLazyBinder FromNewComponentOnRoot()
        {
            Binding.Create = container =>
            {
                var component = container.DefaultParent.gameObject.AddComponent(Binding.ConcreteType);
                container.Inject(component);
                return component;
            };
            return this;
        }
    }
}
