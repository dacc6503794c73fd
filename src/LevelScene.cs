/*
 * Assembles the Level scene in code: every object is created inactive, wired field by field, and
 * switched on only at the end. Build makes the input, camera, mood and background, the player from
 * LevelContent's gun sets and drones, the legacy GuiManager filled by GuiLayouts, and the arcade
 * mode with its generator. Hud builds the LevelGUI canvas, whose buttons call into ArcadeGameMode
 * and LevelGUI, and Sprites supplies the blank sprite arrays it uses.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The Level scene: the input, the playfield camera, the scene mood and background plane, the
/// player, the legacy interface with its windows, LevelGUI's HUD and panels with their buttons, the
/// arcade game mode with its level generator, and the scene state. What a run spawns comes from
/// LevelContent. Objects wake in the order their Awake methods need.
/// </summary>
public static class LevelScene
{
    public static void Build()
    {
        // Every root made here starts inactive, so no Awake runs until the Activate call at the
        // end.
        var input = SceneBuilder.Create<InputManager>("InputManager", null, false);
        CameraEvents camera = SceneBuilder.MainCamera(typeof(LevelScreenControl));
        var screen = camera.GetComponent<LevelScreenControl>();
        screen.guiCamera = camera.GetComponent<Camera>();

        // The holder is never activated, so the prototypes LevelContent builds under it stay out
        // of play.
        Transform prefabs = SceneBuilder.PrefabHolder();
        var content = new LevelContent(prefabs);

        var mood = SceneBuilder.Create<LevelSceneMood>("LevelSceneMood", null, false);
        mood.moodLight = mood.gameObject.AddComponent<Light>();
        var background = SceneBuilder.Create<UVScroller>("BackgroundPlane", null, false);
        background.targetRenderer = background.gameObject.AddComponent<MeshRenderer>();

        // The player needs content's gun sets and drones, so it has to be built after
        // LevelContent.
        Player player = Player(content);

        var gui = SceneBuilder.GuiManager<LevelGuiManager>(camera);
        GuiLayouts.Level(gui);
        // FPSTracker is created active, but it sits under the inactive GuiManager, so it wakes
        // together with it.
        SceneBuilder.Create<FPSTracker>("FPSTracker", gui.transform);
        gui.ConsumableIconAnimation = SceneBuilder.Create<Animation>("ConsumableIconAnimation", gui.transform);
        gui.ConsumableIconAnimation.gameObject.AddComponent<MeshRenderer>();
        // a clip per consumable, named as Player.SetConsumable names it
        foreach (string consumable in new[] { "Emp", "Nuke", "SuperShield" })
        {
            gui.ConsumableIconAnimation.AddClip(new AnimationClip { name = consumable }, consumable);
        }
        gui.countdownTickAudio = gui.gameObject.AddComponent<AudioSource>();
        // The screen control and the input both get this same GuiManager instance before any of
        // them wakes.
        screen.levelGui = gui;
        input.GuiManager = gui;

        var arcade = SceneBuilder.Create<ArcadeGameMode>("ArcadeGameMode", null, false);
        var generator = SceneBuilder.Create<ArcadeLevelGenerator>("ArcadeLevelGenerator", null, false);
        generator.arcadeGameMode = arcade;
        generator.backgroundSceneryPlane = background.gameObject;
        generator.sceneMood = mood;
        generator.AdvancedWaveSpawnTable = "WaveSpawnTableAdvanced";
        generator.availableLoot = content.Loots;
        generator.lootPrototypeHolder = SceneBuilder.Node("LootPrototypes", generator.transform);
        arcade.player = player;
        arcade.gui = gui;
        arcade.levelGenerator = generator;
        arcade.BackgroundMusic = arcade.gameObject.AddComponent<AudioSource>();
        arcade.BonusTextEffect = content.Effect("BonusText");
        arcade.RankUpEffect = content.RankUpEffect();
        arcade.CouponEffect = content.Effect("CouponEffect");
        arcade.deathNukeEffect = content.Effect("DeathNuke");
        arcade.newGUI = Hud(arcade, prefabs);
        // This has to follow the Hud call, which creates the LevelGUI that the arcade mode and the
        // controls now share.
        player.GetComponent<PlayerControls>().newGUI = arcade.newGUI;

        var state = SceneBuilder.Create<LevelSceneState>("LevelSceneState", null, false);
        state.player = player;
        state.gameMode = arcade;

        // Only these roots are switched on. Children created inactive below them, such as the HUD
        // panels, stay hidden, and the prefab holder stays off.
        SceneBuilder.Activate(input, camera, mood, background, player, gui, arcade.newGUI, generator, arcade, state);
    }

    /// <summary>
    /// The ship: its three gun sets and gun, the drone prototypes, the super shield, the FingerRef
    /// point and a body whose rigidbody meets enemies and loot and whose collider enemy shots hit.
    /// </summary>
    private static Player Player(LevelContent content)
    {
        GameObject ship = SceneBuilder.Create("Player", null, false);
        var player = ship.AddComponent<Player>();
        player.gunSets = content.GunSets;
        player.dronePrototypes = content.Drones;
        player.gun = SceneBuilder.Node("Gun", ship.transform).AddComponent<Gun>();
        // The gun sits half a unit above the ship's origin, and its shots hit only the Enemy
        // layer.
        player.gun.transform.localPosition = new Vector3(0f, 0.5f, 0f);
        player.gun.hitLayers = 1 << LayerMask.NameToLayer("Enemy");
        player.superShield = SceneBuilder.Node("SuperShield", ship.transform);
        player.superShield.AddComponent<AudioSource>();
        // FingerRef gets no component; it only marks a point one unit below the ship.
        SceneBuilder.Node("FingerRef", ship.transform).transform.localPosition = new Vector3(0f, -1f, 0f);

        GameObject body = SceneBuilder.Node("CollisionInitiator", ship.transform);
        body.layer = LayerMask.NameToLayer("Player");
        body.AddComponent<SphereCollider>();
        body.AddComponent<ColliderControl>().objectRoot = ship;
        var initiator = body.AddComponent<CollisionInitiator>();
        initiator.rigidBody = body.AddComponent<Rigidbody>();
        // Shift binds tighter than |, so the mask holds one bit for Enemy and one for Loot. With
        // layers 8 and 9 it would be 256 | 512 = 768.
        initiator.collideWithLayers = 1 << LayerMask.NameToLayer("Enemy") | 1 << LayerMask.NameToLayer("Loot");
        return player;
    }

    /// <summary>
    /// LevelGUI on its canvas: the HUD, the gun panel in its four placements with the quit button,
    /// the drone selection, the notice, the really-quit, continue and game-over panels, and the
    /// prefabs it copies; every button calls what it names.
    /// </summary>
    private static LevelGUI Hud(ArcadeGameMode arcade, Transform prefabs)
    {
        // The canvas starts inactive and is switched on as arcade.newGUI by Build's Activate call,
        // after all the fields below are set.
        Transform canvas = SceneBuilder.Create<Canvas>("Canvas", null, false).transform;
        var hud = canvas.gameObject.AddComponent<LevelGUI>();
        hud.arcade = arcade;
        hud.scoreText = SceneBuilder.Text("Score", canvas);
        hud.rankText = SceneBuilder.Text("Rank", canvas);
        hud.consAmount = SceneBuilder.Text("ConsumableAmount", canvas);
        hud.rankFill = SceneBuilder.Image("RankFill", canvas);
        hud.healthBar = SceneBuilder.Image("HealthBar", canvas);
        hud.shieldBar = SceneBuilder.Image("ShieldBar", canvas);
        hud.consumableIcon = SceneBuilder.Image("ConsumableIcon", canvas);
        // indexed by the consumable's icon id, 0 being none
        hud.consumableSprites = Sprites("Consumable", 4);

        // Four copies of the gun panel are built, one per placement. Each holds three gun buttons
        // and one consumable entry.
        hud.gunSelections = new GameObject[4];
        for (int placement = 0; placement < hud.gunSelections.Length; placement++)
        {
            Transform panel = (hud.gunSelections[placement] = SceneBuilder.Create("GunSelection" + placement, canvas, false)).transform;
            for (int i = 0; i < 3; i++)
            {
                // The copy is needed because the lambda captures the variable, and the shared loop
                // variable i would be 3 by the time any button is clicked.
                int gun = i;
                var level = SceneBuilder.Button("SelectGun" + i, panel, () => arcade.controls_OnGunSelected(gun)).gameObject.AddComponent<SetGunLevels>();
                level.gunType = i;
                level.gunLevel = SceneBuilder.Text("GunLevel" + i, level.transform);
            }
            var consumable = SceneBuilder.Create<SetGunLevels>("Consumable", panel);
            // A gunType of -1 sets this entry apart from the gun entries 0 to 2.
            consumable.gunType = -1;
            // Three sprites, ConsumableIcon0 to ConsumableIcon2. consIcon is the Image that
            // SceneBuilder.Button attached to the fire button.
            consumable.consSprites = Sprites("ConsumableIcon", 3);
            consumable.consButton = SceneBuilder.Button("FireConsumable", consumable.transform, arcade.gunMenu_OnConsumableFired).gameObject;
            consumable.consIcon = consumable.consButton.GetComponent<Image>();
            consumable.gunLevel = SceneBuilder.Text("ConsumableCount", consumable.consButton.transform);
        }
        Button quit = SceneBuilder.Button("Quit", canvas, hud.OpenReallyQuit);
        // Listeners run in the order added, so the really-quit panel opens before the mode's quit
        // handler runs. The button itself starts hidden.
        quit.onClick.AddListener(arcade.levelGuiManager_OnQuit);
        hud.quitButton = quit.gameObject;
        hud.quitButton.SetActive(false);

        hud.droneSelectionPanel = SceneBuilder.Create("DroneSelection", canvas, false);
        Transform drones = hud.droneSelectionPanel.transform;
        // a drone's sprite tells its state: i not chosen, i + 3 chosen
        hud.droneStateSprites = Sprites("Drone", 6);
        hud.droneImgs = new Image[3];
        hud.droneDescs = new TextMeshProUGUI[3];
        hud.premIcons = new GameObject[3];
        for (int i = 0; i < 3; i++)
        {
            int drone = i;
            // drone is copied for the same reason as gun above.
            Button select = SceneBuilder.Button("SelectDrone" + i, drones, () => hud.SelectDrone(drone));
            hud.droneImgs[i] = select.image;
            // Each button starts on its not-chosen sprite, index i.
            select.image.sprite = hud.droneStateSprites[i];
            hud.droneDescs[i] = SceneBuilder.Text("DroneDesc" + i, select.transform);
            hud.premIcons[i] = SceneBuilder.Image("PremiumIcon" + i, select.transform).gameObject;
        }
        hud.creditDisplay = SceneBuilder.Text("CreditDisplay", drones);
        SceneBuilder.Button("DroneSelectionFinished", drones, hud.DroneSelectionFinished);
        SceneBuilder.Button("OpenShop", drones, hud.OpenShop);
        hud.shopPrefab = StartScreenScene.ShopPrefab(prefabs);

        hud.notEnoughCredits = SceneBuilder.Create("NotEnoughCredits", canvas, false);
        // The text is looked up once, at build time, from the "error/premium" key.
        SceneBuilder.Text("NotEnoughCreditsText", hud.notEnoughCredits.transform, Localization.Instance.GetLocaText("error/premium"));
        SceneBuilder.Button("CancelGetPremium", hud.notEnoughCredits.transform, hud.CancelGetPremium);
        SceneBuilder.Button("BuyPremium", hud.notEnoughCredits.transform, hud.OpenShop);

        hud.reallyQuit = SceneBuilder.Create("ReallyQuit", canvas, false);
        SceneBuilder.Button("ReallyQuitYes", hud.reallyQuit.transform, arcade.onAskQuitYes);
        // The No button first closes the panel through LevelGUI and then notifies the arcade mode.
        SceneBuilder.Button("ReallyQuitNo", hud.reallyQuit.transform, hud.CloseReallyQuit).onClick.AddListener(arcade.onAskQuitNo);

        hud.continuePanel = SceneBuilder.Create("ContinuePanel", canvas, false);
        Transform cont = hud.continuePanel.transform;
        hud.countDown = SceneBuilder.Text("Countdown", cont);
        hud.contNumberText = SceneBuilder.Text("Continues", cont);
        // The price panel and its label are active children of the inactive continue panel, so
        // they show whenever that panel does.
        hud.continuePricePanel = SceneBuilder.Create("ContinuePricePanel", cont);
        hud.continuePrice = SceneBuilder.Text("ContinuePrice", hud.continuePricePanel.transform);
        // contBtnText is the label inside the BuyContinue button, not a sibling in the panel.
        hud.contBtnText = SceneBuilder.Text("BuyContinueLabel", SceneBuilder.Button("BuyContinue", cont, hud.BuyContinue).transform);
        SceneBuilder.Button("CloseContinue", cont, hud.CloseContinue);

        var gameOver = SceneBuilder.Create<GameOverPanel>("GameOverPanel", canvas, false);
        hud.gameOverPanel = gameOver.gameObject;
        gameOver.finalScore = SceneBuilder.Text("FinalScore", gameOver.transform);
        // The warning and the new-record notice start hidden inside the panel, while the highscore
        // container starts active.
        gameOver.goOnlineWarning = SceneBuilder.Create("GoOnlineWarning", gameOver.transform, false);
        gameOver.newAlltimeScore = SceneBuilder.Create("NewAlltimeScore", gameOver.transform, false);
        SceneBuilder.Text("NewAlltimeScoreText", gameOver.newAlltimeScore.transform);
        gameOver.highscoreContainer = SceneBuilder.Create("HighscoreContainer", gameOver.transform);
        // Two separately named row prefabs, kept under the inactive prefab holder.
        gameOver.highscorePrefab = StartScreenScene.ScoreRowPrefab("ScoreRow", prefabs);
        gameOver.highscorePlayerPrefab = StartScreenScene.ScoreRowPrefab("PlayerScoreRow", prefabs);
        SceneBuilder.Button("GameOverMenu", gameOver.transform, arcade.gameover_OnMenuButtonclicked);
        SceneBuilder.Button("GameOverRetry", gameOver.transform, arcade.gameover_OnRetryButtonclicked);
        hud.nameChangePrefab = StartScreenScene.ChangeNamePrefab(prefabs);
        return hud;
    }

    /// <summary>
    /// Makes count blank sprites named by name plus index, so Sprites("Drone", 6) gives Drone0 to
    /// Drone5 in the index order the HUD lookups use.
    /// </summary>
    private static Sprite[] Sprites(string name, int count)
    {
        var sprites = new Sprite[count];
        for (int i = 0; i < count; i++)
        {
            sprites[i] = SceneBuilder.Sprite(name + i);
        }
        return sprites;
    }
}
