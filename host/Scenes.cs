using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;

/// <summary>
/// The scenes as Unity would load them, registered by the names the code loads: the splash (first),
/// MainMenuScene, CityScene and GameScene. Each builds the project's components and wires their fields.
/// </summary>
public static class Scenes
{
    public const string Splash = "SplashScene";

    public static DefaultContent Content { get; private set; }
    public static GameContentCatalogSO Catalog => Content.catalog;

    public static void Register()
    {
        StandIn.Reset();
        Content = DefaultContent.Build();
        StandIn.RegisterAsset("DefaultCatalog", Content.catalog);
        StandIn.RegisterAsset(RestaurantLogoCatalog.ResourcePath, Content.logoCatalog);
        StandIn.RegisterScene(Splash, BuildSplash);
        StandIn.RegisterScene("MainMenuScene", () => Menu(true, null, null));
        StandIn.RegisterScene("CityScene", CityScene.Build);
        StandIn.RegisterScene("GameScene", GameScene.Build);
    }

    private static void BuildSplash()
    {
        var bootstrap = SceneKit.Add<GameBootstrap>("GameBootstrap").Set("contentCatalog", Catalog);
        SceneKit.Add<SplashScreen>("Splash").Set("bootstrap", bootstrap);
    }

    /// <summary>The run menu: the main menu itself, or the pause and result menu of the city and game scenes.</summary>
    public static GameManager Menu(bool mainMenu, DeliveryManager deliveryManager, GameInput input)
    {
        SceneKit.Add<EventSystem>("EventSystem");
        var audio = SceneKit.Add<AudioMixerService>("AudioMixerService")
            .Set("mixer", new AudioMixer())
            .Set("deliveryManager", deliveryManager)
            .Set("contentCatalog", Catalog);
        var menu = SceneKit.Add<RunMenuUI>("RunMenu");
        menu.Set("settings", SceneKit.Add<SettingsPanel>("Settings", menu.transform));
        return SceneKit.Add<GameManager>("GameManager")
            .Set("mainMenuScene", mainMenu)
            .Set("contentCatalog", Catalog)
            .Set("deliveryManager", deliveryManager)
            .Set("input", input)
            .Set("menu", menu)
            .Set("audioSettings", audio);
    }
}
