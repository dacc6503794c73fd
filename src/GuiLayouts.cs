/*
 * Turns compact string specs into GuiSetup assets for the legacy GUI's windows. Level fills each
 * window field of a LevelGuiManager through Layout, with Repeat first expanding templated specs
 * into numbered copies. Layout parses each spec into an element, hangs it under the root or under
 * an earlier named element, and then splits every parent's height into equal rows among its
 * children.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The legacy GUI's window layouts in their plainest form: the named elements each window looks
/// up, stacked top to bottom. An element is given as "Name", "Name:Text", "Name:Texture" or
/// "Name:Texture:BehaviourName"; "Parent/Name" places it under another element.
/// </summary>
internal static class GuiLayouts
{
    internal static GuiSetup Popup()
    {
        // The label is nested under Popup_Button, so the root gets three rows: PopupText_Label at
        // y 0, Popup_Button at 1/3 and Close_Button_ClickArea at 2/3. The label fills its button.
        return Layout("Popup", "PopupText_Label:Text", "Popup_Button", "Popup_Button/Button_Label:Text", "Close_Button_ClickArea");
    }

    /// <summary>
    /// The popup and every window LevelGuiManager builds; "{i}" in an element repeats it for each
    /// index below the count given.
    /// </summary>
    internal static void Level(LevelGuiManager gui)
    {
        gui.PopupSetup = Popup();
        gui.TitleBar = Layout("TitleBar", "Score_Label:Text", "Rank_Label:Text", "ConsumableCount_Label:Text", "HealthBar:Texture",
            "ShieldBar:Texture", "RankProgressBar:Texture", "RankProgressBarBg:Texture", "Consumable_Image:Texture",
            "ConsumableBackground_Image:Texture", "CloseButton:Texture", "CloseButtonSection");
        // Repeat expands one spec at a time, so all three Boost{i}_Button entries come before the
        // price labels. Specs without {i}, such as Start_Button, pass through once.
        gui.DroneSelectionWindowSetup = Layout("DroneSelection", Repeat(3, "Boost{i}_Button:Texture:ButtonBehaviour", "Boost{i}Price_Label:Text",
            "Boost{i}Price_Icon:Texture", "Boost{i}Free_Label:Text", "Pricing_Content", "Pricing_Content/TotalPrice_Label:Text",
            "Premium_Button:Texture", "Start_Button:Texture", "PremiumBalance_Label:Text"));
        gui.ContinuesWindowSetup = Layout("Continues", "PremiumBalance_Label:Text", "Continues_Label:Text", "Premium_Button:Texture",
            "Continue_Button:Texture", "Continue_Button/Buy_Label:Text", "ContinuePrice:Text", "ScoreText_Label:Text", "Countdown_Label:Text",
            "Close_Button_ClickArea");
        gui.ReallyQuitWindowSetup = Layout("ReallyQuit", "Yes_Button", "No_Button");
        gui.ShopWindowSetup = Layout("Shop", "PremiumBalance_Label:Text", "Close_Button_ClickArea", "ProductContainer", "Info_Label:Text");
        gui.ShopItemSetup = Layout("ShopItem", "Product_Label:Text", "Product_Button");
        // Gun0_Button to Gun2_Button are added before the nested labels that name them as parents.
        // Layout needs this order.
        gui.GunMenuSetup = Layout("GunMenu", Repeat(3, "Gun{i}_Button:Texture", "Gun{i}_Button/Gun{i}_Label:Text", "Gun{i}_Pos",
            "Consumable_Button:Texture", "Consumable_Button/Consumable_Icon:Texture", "Consumable_Button/Consumable_Label:Text",
            "Consumable_Pos", "Alt_Pos_Left", "Alt_Pos_Right", "Alt_Pos_Bottom"));
        gui.LoadingScreenSetup = Layout("Loading");
        gui.GameOverSetup = Layout("Gameover", Repeat(GameoverWindow.RankElementCount, "Rank{i}", "Rank{i}/Name:Text", "Rank{i}/Score:Text",
            "Rank{i}/Rank:Text", "Menu_Button:Texture", "TryAgain_Button:Texture", "HighscorePanel", "AchievedScore:Text", "Ranks",
            "OfflineText:Text", "AlltimePanel", "AlltimePanel/AlltimeText:Text"));
        gui.GameOverNameSetup = Layout("GameoverName", "OK_Button", "Name_Label:Text:TextInputGuiBhvr", "GameOverText_Label:Text");
    }

    /// <summary>
    /// Copies each spec count times, with {i} replaced by 0 to count - 1, or once if it has no {i}.
    /// Repeat(2, "A{i}", "B") gives A0, A1, B. A count of zero or less drops the templated specs.
    /// </summary>
    private static string[] Repeat(int count, params string[] elements)
    {
        var result = new List<string>();
        foreach (string e in elements)
        {
            for (int i = 0; i < (e.Contains("{i}") ? count : 1); i++)
            {
                result.Add(e.Replace("{i}", i.ToString()));
            }
        }
        return result.ToArray();
    }

    /// <summary>
    /// Works in two passes: the first creates and attaches the elements in spec order, and the
    /// second sets row positions once every parent has all its children.
    /// </summary>
    internal static GuiSetup Layout(string name, params string[] elements)
    {
        var setup = ScriptableObject.CreateInstance<GuiSetup>();
        setup.name = name;
        setup.Root = element(name);
        var byName = new Dictionary<string, GuiSetup._Element>();
        foreach (string spec in elements)
        {
            string[] parts = spec.Split(':');
            string[] path = parts[0].Split('/');
            // Only the first path segment picks the parent and only the last segment gives the
            // name. The parent must appear earlier in the specs, or the dictionary lookup throws
            // KeyNotFoundException. Any second part other than "Text" selects texture content.
            GuiSetup._Element parent = path.Length > 1 ? byName[path[0]] : setup.Root;
            GuiSetup._Element e = element(path[path.Length - 1]);
            if (parts.Length > 1)
            {
                e.contentType = parts[1] == "Text" ? GuiSetup.ContentType.Text : GuiSetup.ContentType.Texture;
            }
            if (parts.Length > 2)
            {
                e.behaviourName = parts[2];
            }
            parent.children.Add(e);
            // An element that reuses a name replaces the earlier entry here, so later children
            // attach to the newer element, though both stay in the tree.
            byName[e.name] = e;
        }
        // Adding the root after the specs lets the row pass below lay out the root's direct
        // children as well.
        byName[name] = setup.Root;
        foreach (GuiSetup._Element e in byName.Values)
        {
            // siblings share their parent's height in rows
            int count = e.children.Count;
            for (int i = 0; i < count; i++)
            {
                // With three children, they get y 0, 1/3 and 2/3 and a height of 1/3 each. An
                // element without children is skipped because the loop is empty.
                e.children[i].pos = new Vector2(0f, (float)i / count);
                e.children[i].size = new Vector2(1f, 1f / count);
            }
        }
        return setup;
    }

    private static GuiSetup._Element element(string name)
    {
        // Each element gets its own content objects, material and 1×1 texture, so no two elements
        // share them.
        return new GuiSetup._Element
        {
            name = name,
            textContent = new GuiSetup._TextGuiContent(),
            textureContent = new GuiSetup._TextureGuiContent { material = new Material(), texture = new Texture2D(1, 1) },
            scalableTextureContent = new GuiSetup._ScalableTextureGuiContent(),
            children = new List<GuiSetup._Element>()
        };
    }
}
