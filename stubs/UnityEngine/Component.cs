// Stand-in for UnityEngine's Component, Behaviour and MonoBehaviour: the lifecycle messages are found by
// name, public or private, and run as the engine runs them (Awake when first active, OnEnable/OnDisable,
// Start before the first Update, Update, LateUpdate, OnDestroy), plus coroutines.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public override string name
        {
            get => gameObject.name;
            set => gameObject.name = value;
        }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public Component GetComponent(Type type) => gameObject.GetComponent(type);
        public bool TryGetComponent<T>(out T component) => gameObject.TryGetComponent(out component);
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();

        internal override void DestroyNow()
        {
            if (IsDestroyed) return;
            // Unity doesn't throw here. It logs an error and leaves the Transform in place, while
            // this stub throws InvalidOperationException.
            if (this is Transform) throw new InvalidOperationException("A Transform can't be destroyed.");
            if (this is Behaviour behaviour && gameObject.activeInHierarchy) behaviour.OnBecameInactive();
            DestroyComponent();
        }

        internal virtual void DestroyComponent()
        {
            base.DestroyNow();
            gameObject.RemoveComponent(this);
        }
    }

    public class Behaviour : Component
    {
        private bool _enabled = true;

        internal bool Awoken;
        internal bool Started;
        private bool _onEnableCalled;

        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (!Awoken || gameObject == null || !gameObject.activeInHierarchy) return;
                if (value) CallEnable();
                else CallDisable();
            }
        }

        public bool isActiveAndEnabled => _enabled && !IsDestroyed && gameObject.activeInHierarchy;

        internal void OnBecameActive()
        {
            if (!Awoken)
            {
                Awoken = true;
                SendLifecycleMessage("Awake");
            }
            if (_enabled && !IsDestroyed) CallEnable();
        }

        internal void OnBecameInactive()
        {
            if (_onEnableCalled) CallDisable();
        }

        private void CallEnable()
        {
            _onEnableCalled = true;
            SendLifecycleMessage("OnEnable");
        }

        /// <summary>
        /// This runs both when enabled is set to false and when the object goes inactive, and it
        /// stops the coroutines in both cases. Unity stops coroutines only when the GameObject is
        /// deactivated or the behaviour is destroyed, so in Unity a merely disabled MonoBehaviour
        /// keeps its coroutines running.
        /// </summary>
        private void CallDisable()
        {
            _onEnableCalled = false;
            (this as MonoBehaviour)?.StopAllCoroutines();
            SendLifecycleMessage("OnDisable");
        }

        internal override void DestroyComponent()
        {
            if (Awoken) SendLifecycleMessage("OnDestroy");
            (this as MonoBehaviour)?.StopAllCoroutines();
            base.DestroyComponent();
            EngineLoop.Unregister(this);
        }

        private static readonly ConcurrentDictionary<(Type, string), MethodInfo> MessageCache = new ConcurrentDictionary<(Type, string), MethodInfo>();

        internal void SendLifecycleMessage(string message)
        {
            var method = MessageCache.GetOrAdd((GetType(), message), key => FindMessage(key.Item1, key.Item2));
            if (method == null) return;
            try
            {
                method.Invoke(this, null);
            }
            catch (TargetInvocationException exception)
            {
                EngineLoop.ReportException(exception.InnerException);
            }
        }

        private static MethodInfo FindMessage(Type type, string message)
        {
            for (; type != null && type != typeof(Behaviour); type = type.BaseType)
            {
                var method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (method != null) return method;
            }
            return null;
        }
    }

    public class MonoBehaviour : Behaviour
    {
        private readonly List<Coroutine> _coroutines = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine(this, routine);
            _coroutines.Add(coroutine);
            EngineLoop.StartCoroutine(coroutine);
            return coroutine;
        }

        public void StopAllCoroutines()
        {
            foreach (var coroutine in _coroutines) coroutine.Stop();
            _coroutines.Clear();
        }
    }
}
