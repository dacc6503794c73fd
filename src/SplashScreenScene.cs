using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The SplashScreen scene: the objects kept for the whole session (AppStateHolder with the
/// UnityPlugin and the Purchaser), the input, and the splash shown until the start screen loads.
/// </summary>
public static class SplashScreenScene
{
    public static void Build()
    {
        CameraEvents camera = SceneBuilder.MainCamera(typeof(StandardScreenControl));
        SceneBuilder.Activate(camera);

        var app = SceneBuilder.Create("AppStateHolder", null, false);
        app.AddComponent<UnityPlugin>();
        app.AddComponent<Purchaser>();
        // Its pixels carry the keys Crypt.Initialize reads in Awake.
        app.AddComponent<AppStateHolder>().splashSmall = Resources.Load("SplashSmall", typeof(Texture2D)) as Texture2D;
        SceneBuilder.Activate(app.transform);

        var input = SceneBuilder.Create<InputManager>("InputManager", null, false);
        SceneBuilder.Activate(input);

        Resources.Register("SplashScreens/Splash", new Texture2D(1, 1));
        var gui = SceneBuilder.GuiManager<SplashScreenGuiManager>(camera);
        gui.SplashScreens = new List<string> { "Splash" };
        gui.SplashScreenFormats = new List<float> { 0.5625f };
        input.GuiManager = gui;

        var state = SceneBuilder.Create<SplashScreenSceneState>("SplashScreenSceneState", null, false);
        SceneBuilder.Activate(gui, state);
    }
}
