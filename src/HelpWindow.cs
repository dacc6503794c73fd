/*
 * Shows a help screen that fills its rank label's %rank% placeholder with a fixed 3 and closes
 * when the screen is clicked.
 */
using System;

using UnityEngine;


internal sealed class HelpWindow : GuiWindow
{
    static TextGuiContentPlaceholderReplacer ee;

    internal HelpWindow( GuiPage page, GuiSetup guiSetup )
    : base( page, guiSetup )
    {
        (windowContent["Rank_Label"].Content as TextGuiContent).replacers.Add(new TextGuiContentPlaceholderReplacer((container, origText) =>
        {
            return origText.Replace("%rank%", "3");
        }));

        // Closes on any click event, whatever the button, position or press state.
        windowContent["HelpScreen"].OnClicked += HelpScreen_OnClicked;
    }

    void HelpScreen_OnClicked(GuiElement sender, int button, Vector3 localPos, bool down)
    {
        this.Close();
    }
}
