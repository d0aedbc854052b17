using JetBrains.Annotations;
using Zenject;

namespace BelbeVo {
    [UsedImplicitly]
    class OnAppInstaller : Installer<OnAppInstaller> {
        public override void InstallBindings() {
            IVRPlatformHelper vrPlatformHelper = Container.TryResolve<IVRPlatformHelper>();
            // The flag is true only when the platform SDK is OpenVR. TryResolve can return null,
            // and the flag reads from the result directly.
            PluginState.InFPFC.SetValue(vrPlatformHelper.vrPlatformSDK == VRPlatformSDK.OpenVR, this);

            Container.Bind<FramerateManager>().FromNewComponentOnNewGameObject().AsSingle().NonLazy();
            Container.Bind<SolvarenInputManager>().FromNewComponentOnNewGameObject().AsSingle().NonLazy();
        }
    }
}
