using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The StartScreen scene: NewGUI's main menu, settings, help and highscore panels with their
/// buttons, the credit button with its shop, and the prefabs they copy.
/// </summary>
public static class StartScreenScene
{
    public static void Build()
    {
        // The camera and the InputManager are activated here, before the rest of the scene is
        // built.
        CameraEvents camera = SceneBuilder.MainCamera(typeof(StandardScreenControl));
        var input = SceneBuilder.Create<InputManager>("InputManager", null, false);
        SceneBuilder.Activate(camera, input);

        var state = SceneBuilder.Create<StartScreenSceneState>("StartScreenSceneState", null, false);
        state.gameObject.AddComponent<AudioSource>().loop = true;
        var gui = SceneBuilder.GuiManager<StartScreenGuiManager>(camera);
        gui.PopupSetup = GuiLayouts.Popup();
        state.gui = gui;
        input.GuiManager = gui;

        Transform prefabs = SceneBuilder.PrefabHolder();
        Transform canvas = SceneBuilder.Create<Canvas>("Canvas", null, false).transform;
        var newGUI = canvas.gameObject.AddComponent<NewGUI>();
        gui.newGUI = newGUI;
        newGUI.startScene = state;
        newGUI.inactiveBtnSprite = SceneBuilder.Sprite("ButtonInactive");
        newGUI.activeBtnSprite = SceneBuilder.Sprite("ButtonActive");

        var credits = canvas.gameObject.AddComponent<CreditButton>();
        credits.creditDisplay = SceneBuilder.Text("CreditDisplay", canvas);
        credits.shopPrefab = ShopPrefab(prefabs);
        // CreditButton and NewGUI share the one shop prefab, so both open the same layout.
        newGUI.shopPrefab = credits.shopPrefab;
        newGUI.changeNamePrefab = ChangeNamePrefab(prefabs);

        newGUI.mainMenu = SceneBuilder.Create("MainMenu", canvas);
        Transform menu = newGUI.mainMenu.transform;
        SceneBuilder.Button("StartGame", menu, newGUI.StartGame);
        SceneBuilder.Button("OpenSettings", menu, newGUI.OpenSettings);
        SceneBuilder.Button("OpenHelp", menu, newGUI.OpenHelp);
        SceneBuilder.Button("OpenShop", menu, credits.OpenShop);
        newGUI.highscoreBtn = SceneBuilder.Button("ShowHighscore", menu, newGUI.ShowHighscore);

        newGUI.settingsMenu = SceneBuilder.Create("SettingsMenu", canvas, false);
        Transform settings = newGUI.settingsMenu.transform;
        // Both arrays are sized for the five toggles below and filled by the same index: 0 sound,
        // 1 music, 2 details, 3 change name, 4 notifications. Adding a toggle means growing both
        // arrays, or the loop throws IndexOutOfRangeException.
        newGUI.settingsBtnLabels = new TextMeshProUGUI[5];
        newGUI.settingButtonImgs = new Image[5];
        Button[] toggles =
        {
            SceneBuilder.Button("ToggleSound", settings, newGUI.ToggleSound),
            SceneBuilder.Button("ToggleMusic", settings, newGUI.ToggleMusic),
            SceneBuilder.Button("ToggleDetails", settings, newGUI.ToggleDetails),
            newGUI.nameChangeBtn = SceneBuilder.Button("ChangeName", settings, newGUI.ChangeName),
            SceneBuilder.Button("ToggleNotifications", settings, newGUI.ToggleNotifications)
        };
        for (int i = 0; i < toggles.Length; i++)
        {
            newGUI.settingButtonImgs[i] = toggles[i].image;
            // Each label is a child of its button, named after the button's GameObject name plus
            // "Label".
            newGUI.settingsBtnLabels[i] = SceneBuilder.Text(toggles[i].name + "Label", toggles[i].transform);
        }
        // ToggleControls is not in the arrays; only its label is kept, in controlBtnLabel.
        newGUI.controlBtnLabel = SceneBuilder.Text("ToggleControlsLabel", SceneBuilder.Button("ToggleControls", settings, newGUI.ToggleControls).transform);
        newGUI.nameChangeLabel = SceneBuilder.Text("NameLabel", settings);
        newGUI.playerID = SceneBuilder.Text("PlayerID", settings);
        SceneBuilder.Button("OpenPrivacyPolicy", settings, newGUI.OpenPrivacyPolicy);
        SceneBuilder.Button("StartFakeValidation", settings, newGUI.StartFakeValidation);
        SceneBuilder.Button("CloseSettings", settings, newGUI.CloseSettings);

        newGUI.helpPanel = SceneBuilder.Create("HelpPanel", canvas, false);
        newGUI.helpRankText = SceneBuilder.Text("HelpRankText", newGUI.helpPanel.transform);
        newGUI.itemScale = new GameObject[3];
        // There are three help items, each 600 by 252 with an Icon child.
        for (int i = 0; i < 3; i++)
        {
            newGUI.itemScale[i] = SceneBuilder.Create("HelpItem" + i, newGUI.helpPanel.transform);
            ((RectTransform)newGUI.itemScale[i].transform).sizeDelta = new Vector2(600f, 252f);
            SceneBuilder.Image("Icon", newGUI.itemScale[i].transform);
        }
        SceneBuilder.Button("CloseHelp", newGUI.helpPanel.transform, newGUI.CloseHelp);

        newGUI.highscorePanel = SceneBuilder.Create("HighscorePanel", canvas, false);
        Transform highscore = newGUI.highscorePanel.transform;
        newGUI.highscoreTimer = SceneBuilder.Text("HighscoreTimer", highscore);
        newGUI.scoreContainer = SceneBuilder.Create("ScoreContainer", highscore);
        // This array and activeScoreHighlight pair up by index: 0 is the active sprite and 1 the
        // inactive one, while 0 is the league tab and 1 the all-time tab.
        newGUI.activeScoreSprites = new[] { SceneBuilder.Sprite("TabActive"), SceneBuilder.Sprite("TabInactive") };
        newGUI.activeScoreHighlight = new[]
        {
            SceneBuilder.Button("SwitchToLeague", highscore, newGUI.SwitchToLeague).image,
            SceneBuilder.Button("SwitchToAllTime", highscore, newGUI.SwitchToAllTime).image
        };
        newGUI.showResultsBtn = SceneBuilder.Button("ToggleLast", highscore, newGUI.ToggleLast);
        // This label's text is set by ReplaceKey from the key "highscore/showLast".
        SceneBuilder.Text("ToggleLastLabel", newGUI.showResultsBtn.transform).gameObject.AddComponent<ReplaceKey>().keyName = "highscore/showLast";
        SceneBuilder.Button("HideHighscore", highscore, newGUI.HideHighscore);
        newGUI.scorePrefab = ScoreRowPrefab("ScoreRow", prefabs);
        // The player's own row uses the same layout as the other rows; only the prefab name
        // differs.
        newGUI.playerScorePrefab = ScoreRowPrefab("PlayerScoreRow", prefabs);

        // Runs last, so state, gui and canvas are activated only after every reference above is
        // assigned.
        SceneBuilder.Activate(state, gui, canvas);
    }

    /// <summary>
    /// One highscore row, filled by FillHighscoreEntry.
    /// </summary>
    internal static GameObject ScoreRowPrefab(string name, Transform prefabs)
    {
        var row = SceneBuilder.Create<FillHighscoreEntry>(name, prefabs);
        row.posText = SceneBuilder.Text("Rank", row.transform);
        row.playerName = SceneBuilder.Text("Name", row.transform);
        row.scoreText = SceneBuilder.Text("Score", row.transform);
        row.rankUpArrow = SceneBuilder.Create("RankUpArrow", row.transform, false);
        // RankUps is a child of the arrow, so it shows and hides with it.
        row.rankUpNumber = SceneBuilder.Text("RankUps", row.rankUpArrow.transform);
        return row.gameObject;
    }

    /// <summary>
    /// The change-name dialog: the name field, its error line and the accept and close buttons.
    /// </summary>
    internal static GameObject ChangeNamePrefab(Transform prefabs)
    {
        var dialog = SceneBuilder.Create<ChangeName>("ChangeNameDialog", prefabs);
        dialog.inputField = SceneBuilder.Create<TMP_InputField>("NameInput", dialog.transform);
        dialog.errorMsg = SceneBuilder.Text("NameError", dialog.transform);
        SceneBuilder.Button("AcceptNameChange", dialog.transform, dialog.AcceptNameChange);
        dialog.closeBtn = SceneBuilder.Button("CloseNameChange", dialog.transform, () => dialog.CloseNameChange()).gameObject;
        return dialog.gameObject;
    }

    /// <summary>
    /// The shop: five premium amounts with the store's prices, a buy button each, and close.
    /// </summary>
    internal static GameObject ShopPrefab(Transform prefabs)
    {
        var shop = SceneBuilder.Create<FillShopItems>("Shop", prefabs);
        // Slot i of creditAmounts and prices belongs to BuyItem i.
        shop.creditAmounts = new TextMeshProUGUI[5];
        shop.prices = new TextMeshProUGUI[5];
        for (int i = 0; i < 5; i++)
        {
            // This is a copy made per pass. If the lambda captured the loop variable i, every
            // button would call BuyItem(5) once the loop ends.
            int index = i;
            Transform item = SceneBuilder.Button("BuyItem" + i, shop.transform, () => shop.BuyItem(index)).transform;
            // Every item has children called "Amount" and "Price", so these names repeat under
            // each button.
            shop.creditAmounts[i] = SceneBuilder.Text("Amount", item);
            shop.prices[i] = SceneBuilder.Text("Price", item);
        }
        shop.message = SceneBuilder.Text("ShopMessage", shop.transform);
        SceneBuilder.Button("CloseShop", shop.transform, shop.Close);
        return shop.gameObject;
    }
}
