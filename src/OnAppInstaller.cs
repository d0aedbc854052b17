using JetBrains.Annotations;
using Zenject;

namespace BelbeVo {
    [UsedImplicitly]
    class OnAppInstaller : Installer<OnAppInstaller> {
        public override void InstallBindings() {
            IVRPlatformHelper vrPlatformHelper = Container.TryResolve<IVRPlatformHelper>();
            // No platform helper, or one with an unknown SDK, means no headset: the game runs in FPFC.
            PluginState.InFPFC.SetValue(vrPlatformHelper == null || vrPlatformHelper.vrPlatformSDK == VRPlatformSDK.Unknown, this);

            Container.Bind<FramerateManager>().FromNewComponentOnNewGameObject().AsSingle().NonLazy();
            Container.Bind<SolvarenInputManager>().FromNewComponentOnNewGameObject().AsSingle().NonLazy();
        }
    }
}
