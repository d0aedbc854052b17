/*
 * Installs gameplay-scene bindings only when the plugin is enabled in config: a drivers manager,
 * two components on new game objects, and the gameplay saber manager with a fixed execution order.
 */
using JetBrains.Annotations;
using Zenject;

namespace BelbeVo {
    [UsedImplicitly]
    class OnGameplayCoreInstaller : Installer<OnGameplayCoreInstaller> {
        public override void InstallBindings() {
            // When disabled, the method returns before binding anything, so none of these objects
            // exist during gameplay.
            if (!PluginConfig.Instance.EnabledOV.Value) {
                return;
            }

            Container.BindInterfacesAndSelfTo<GameplayDriversManager>().AsSingle();

            BindModels();
        }

        private void BindModels() {
            Container.Bind<InteropSabersManager>().FromNewComponentOnNewGameObject().AsSingle().NonLazy();
            Container.Bind<GameplayColorSyncManager>().FromNewComponentOnNewGameObject().AsSingle().NonLazy();

            Container.BindInterfacesAndSelfTo<GameplaySabersManager>().AsSingle();
            // Zenject runs higher execution orders later, so this manager's lifecycle calls come
            // after default-ordered (0) bindings.
            Container.BindExecutionOrder<GameplaySabersManager>(100);
        }
    }
}
