// Stand-in for Zenject's installers: Installer<T> (built and injected by its container, then
// installed) and MonoInstaller, whose Container (protected in Zenject) is public here and is set by
// the context that runs it.
namespace Zenject
{
    public abstract class Installer<TDerived> where TDerived : Installer<TDerived>
    {
        [Inject]
        private DiContainer _container;

        protected DiContainer Container => _container;

        public abstract void InstallBindings();

        public static void Install(DiContainer container) => container.Instantiate<TDerived>().InstallBindings();
    }

    public abstract class MonoInstallerBase : UnityEngine.MonoBehaviour
    {
        public DiContainer Container { get; internal set; }

        public abstract void InstallBindings();
    }

    public abstract class MonoInstaller : MonoInstallerBase {}
}
