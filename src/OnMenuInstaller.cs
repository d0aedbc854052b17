/*
 * Binds menu-scene services: each UI screen's view controller together with its manager, then the
 * menu saber components. The saber components are added to the container's root object and
 * resolved eagerly through NonLazy.
 */
using JetBrains.Annotations;
using BelbeVo.UI;
using Zenject;

namespace BelbeVo {
    [UsedImplicitly]
    public class OnMenuInstaller : Installer<OnMenuInstaller> {
        public override void InstallBindings() {
            BindUI();
            BindMenuSabers();
        }

        private void BindMenuSabers() {
            Container.Bind<MenuSabersManager>().FromNewComponentOnRoot().AsSingle().NonLazy();
            Container.Bind<MenuHandlesManager>().FromNewComponentOnRoot().AsSingle().NonLazy();
            // Injects EditorScreenManager and PreviewScreenManager, which BindUI registers as
            // singletons, so both bindings have to stay in place for it to resolve.
            Container.Bind<EditorSabersManager>().FromNewComponentOnRoot().AsSingle().NonLazy();
            Container.Bind<MenuColorSyncManager>().FromNewComponentOnRoot().AsSingle().NonLazy();
        }

        private void BindUI() {
            // BindInterfacesAndSelfTo also registers the type's interfaces, so Zenject picks up
            // any lifecycle interfaces it implements.
            Container.BindInterfacesAndSelfTo<ModPanelUIHelper>().AsSingle();

            Container.Bind<EditorScreenViewController>()
                .FromNewComponentAsViewController()
                .AsSingle();
            Container.BindInterfacesAndSelfTo<EditorScreenManager>().AsSingle();

            Container.Bind<PreviewScreenViewController>()
                .FromNewComponentAsViewController()
                .AsSingle();
            Container.BindInterfacesAndSelfTo<PreviewScreenManager>().AsSingle();
        }
    }
}
