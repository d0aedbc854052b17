// Stand-in for Zenject's SceneContext, which the host's part runs: Run installs its installers,
// resolves the non-lazy bindings and initialises the IInitializables in execution order; the
// ITickables tick every frame (on EngineLoop.OnTick), and the IDisposables are disposed in reverse
// order when the context's object is destroyed, as when its scene ends.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Zenject
{
    public class SceneContext : MonoBehaviour
    {
        private List<ITickable> _tickables = new List<ITickable>();
        private List<IDisposable> _disposables = new List<IDisposable>();

        public List<MonoInstaller> Installers { get; } = new List<MonoInstaller>();

        /// <summary>
        /// Stand-in only: the context whose container this one falls back to (the app's, for a scene).
        /// </summary>
        public SceneContext ParentContext { get; set; }

        public DiContainer Container { get; private set; }

        /// <summary>
        /// Stand-in only: runs a context on a new object with one installer of type T, set up first.
        /// </summary>
        public static SceneContext Run<T>(string name, SceneContext parent = null, Action<T> setUp = null) where T : MonoInstaller
        {
            var context = new GameObject(name).AddComponent<SceneContext>();
            var installer = context.gameObject.AddComponent<T>();
            setUp?.Invoke(installer);
            context.Installers.Add(installer);
            context.ParentContext = parent;
            context.Run();
            return context;
        }

        public void Run()
        {
            Container = new DiContainer(ParentContext?.Container) { DefaultParent = transform };
            foreach (var installer in Installers)
            {
                installer.Container = Container;
                installer.InstallBindings();
            }

            Container.ResolveNonLazy();
            var initializables = Container.ResolveAllLocal<IInitializable>().OrderBy(Container.ExecutionOrderOf).ToList();
            _tickables = Container.ResolveAllLocal<ITickable>().OrderBy(Container.ExecutionOrderOf).ToList();
            _disposables = Container.ResolveAllLocal<IDisposable>().OrderBy(Container.ExecutionOrderOf).Reverse().ToList();

            foreach (var initializable in initializables) initializable.Initialize();
            EngineLoop.OnTick += Tick;
        }

        private void Tick()
        {
            foreach (var tickable in _tickables) tickable.Tick();
        }

        private void OnDestroy()
        {
            EngineLoop.OnTick -= Tick;
            foreach (var disposable in _disposables) disposable.Dispose();
        }
    }
}
