// Stand-in for BSIPA's plug-in attributes and loader: PluginLoader.Start finds the [Plugin] class in an
// assembly, builds it through its [Init] constructor (giving it a logger) and calls its [OnStart]
// methods; the returned plug-in's Exit calls its [OnExit] methods. Not the real loader.
using System;
using System.Linq;
using System.Reflection;

namespace IPA
{
    public enum RuntimeOptions
    {
        SingleStartInit,
        DynamicInit
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PluginAttribute : Attribute
    {
        public RuntimeOptions RuntimeOptions { get; }

        public PluginAttribute(RuntimeOptions runtimeOptions)
        {
            RuntimeOptions = runtimeOptions;
        }
    }

    [AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Method)]
    public sealed class InitAttribute : Attribute {}

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class OnStartAttribute : Attribute {}

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class OnExitAttribute : Attribute {}
}

namespace IPA.Loader
{
    public sealed class LoadedPlugin
    {
        internal LoadedPlugin(object instance, Logging.Logger logger)
        {
            Instance = instance;
            Logger = logger;
        }

        public object Instance { get; }
        public Logging.Logger Logger { get; }

        public void Exit() => PluginLoader.CallMarked<OnExitAttribute>(Instance);
    }

    public static class PluginLoader
    {
        public static LoadedPlugin Start(Assembly assembly)
        {
            var type = assembly.GetTypes().Single(t => t.IsDefined(typeof(PluginAttribute), false));
            var logger = new Logging.Logger(assembly.GetName().Name);
            var constructor = type.GetConstructors().FirstOrDefault(c => c.IsDefined(typeof(InitAttribute), false));
            var instance = constructor != null
                ? constructor.Invoke(constructor.GetParameters().Select(_ => (object)logger).ToArray())
                : Activator.CreateInstance(type);
            CallMarked<OnStartAttribute>(instance);
            return new LoadedPlugin(instance, logger);
        }

        internal static void CallMarked<T>(object instance) where T : Attribute
        {
            foreach (var method in instance.GetType().GetMethods().Where(m => m.IsDefined(typeof(T), false)))
                method.Invoke(instance, null);
        }
    }
}
