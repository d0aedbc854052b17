// Stand-in for the game's three installers that the mod patches. Each InstallBindings is kept from
// inlining so that a Harmony postfix on it runs. PCAppInit binds the app's services, the gameplay core
// installer a level's, the menu's settings installer the menu player.
using System.Runtime.CompilerServices;
using Zenject;

public class PCAppInit : MonoInstaller
{
    /// <summary>
    /// Stand-in only: the VR platform the game runs on; Unknown (no headset) binds no platform helper.
    /// </summary>
    public VRPlatformSDK vrPlatformSDK;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void InstallBindings()
    {
        if (vrPlatformSDK != VRPlatformSDK.Unknown)
            Container.Bind<IVRPlatformHelper>().FromInstance(new VRPlatformHelper(vrPlatformSDK)).AsSingle();
        Container.Bind<PlayerDataModel>().AsSingle();
    }
}

/// <summary>
/// Its container's parent must hold the app's PlayerDataModel, whose selected colour scheme the level
/// plays with.
/// </summary>
public class GameplayCoreInstaller : MonoInstaller
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void InstallBindings()
    {
        Container.Bind<ColorScheme>().FromInstance(Container.Resolve<PlayerDataModel>().playerData.colorSchemesSettings.GetSelectedColorScheme()).AsSingle();
        Container.Bind<ColorManager>().AsSingle();
        Container.Bind<BeatmapObjectManager>().AsSingle();
        Container.BindInterfacesAndSelfTo<ScoreController>().AsSingle();
        Container.BindInterfacesAndSelfTo<ComboController>().AsSingle();
        Container.BindInterfacesAndSelfTo<GameEnergyCounter>().AsSingle();
        Container.BindInterfacesAndSelfTo<AudioTimeSyncController>().AsSingle();
        Container.Bind<SaberManager>().FromNewComponentOnNewGameObject().AsSingle().NonLazy();
    }
}

/// <summary>
/// Its container's parent is the app's, which holds the PlayerDataModel the menu reads.
/// </summary>
public class MainSettingsMenuViewControllersInstaller : MonoInstaller
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void InstallBindings()
    {
        Container.Bind<MenuPlayerController>().FromNewComponentOnNewGameObject().AsSingle().NonLazy();
    }
}
