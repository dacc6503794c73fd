/*
 * Dialog for editing the player name. Open fills the input from the persisted name. OK trims
 * whitespace, checks that the length is 3 to 15, and submits the name to Backend, which may accept
 * it, refuse it or fail. Backend calls the window back with the result, and each outcome shows a
 * message or closes the window. Losing the connection closes the window. The owner must call
 * Update each frame to drive the text input behaviour.
 */
using UnityEngine;

class ChangeNameWindow : GuiWindow
{
    private int minLength = 3;
    private int maxLength = 15;

    /// <summary>
    /// Reads the live text of the input label, so it reflects the trimmed text only after OK has
    /// written it back.
    /// </summary>
    internal string PlayerName
    {
        get {
            return (this.windowContent["Name_Label"].Content as TextGuiContent).Text;
        }
    }

    internal ChangeNameWindow (GuiPage page, GuiSetup guiSetup) : base (page, guiSetup)
    {
        this.windowContent["OK_Button"].OnClicked += new GuiElement.MouseButtonEventHandler(okButton_OnClicked);
        if (this.windowContent.ContainsKey("Close_Button_ClickArea"))
        {
            this.windowContent["Close_Button_ClickArea"].OnClicked += new GuiElement.MouseButtonEventHandler(closeButton_OnClicked);
        }
        Backend.OnConnectivityChanged += new OnConnectionChangedHandler(Backend_OnConnectivityChanged);
    }

    protected override void dispose()
    {
        Backend.OnConnectivityChanged -= new OnConnectionChangedHandler(Backend_OnConnectivityChanged);
        // The input behaviour is disposed before the base window is disposed.
        this.windowContent["Name_Label"].GetBehaviour().Dispose();
        base.dispose();
    }

    internal override void Open()
    {
        if (PersistentState.Instance.PlayerNameSet) {
            (this.windowContent["Name_Label"].Content as TextGuiContent).Text = PersistentState.Instance.Name;
        } else {
            (this.windowContent["Name_Label"].Content as TextGuiContent).Text = string.Empty;
        }
        // After base.Open, the max-length handler is removed and then re-added, so repeated opens
        // keep one subscription.
        base.Open();

        (this.windowContent["Name_Label"].GetBehaviour() as TextInputGuiBhvr).OnMaxLengthReached -= new System.EventHandler(name_OnMaxLength);
        (this.windowContent["Name_Label"].GetBehaviour() as TextInputGuiBhvr).OnMaxLengthReached += new System.EventHandler(name_OnMaxLength);
    }

    internal void Update()
    {
        (this.windowContent["Name_Label"].GetBehaviour() as TextInputGuiBhvr).Update();
    }

    protected void name_OnMaxLength(object sender, System.EventArgs args)
    {
        ShowMessage(string.Empty, "error/namelong", null, true);
    }

    protected void closeButton_OnClicked(GuiElement sender, int button, Vector3 localPos, bool down)
    {
        Close();
    }

    protected void okButton_OnClicked(GuiElement sender, int button, Vector3 localPos, bool down)
    {
        (this.windowContent["Name_Label"].Content as TextGuiContent).Text = (this.windowContent["Name_Label"].Content as TextGuiContent).Text.Trim(new char[] { ' ', '\t', '\r', '\n' });

        // The trimmed text is written back before the checks. For example, "  Al " becomes "Al",
        // whose length of 2 is below 3, so the too-short message is shown.
        if (PlayerName.Length < minLength)
        {
            ShowMessage(string.Empty, "error/nameshort", null, true);
        }
        else if (PlayerName.Length > maxLength)
        {
            ShowMessage(string.Empty, "error/namelong", null, true);
        }
        else
        {
            Submit ();
        }
    }

    protected void Submit()
    {
        // An unchanged name closes the window without a backend call.
        if (PlayerName == PersistentState.Instance.Name)
        {
            Close();
            return;
        }

        // Backend failure and refusal keep the window open. On acceptance, the name the callback
        // returns is stored and persisted, not the typed text.
        Backend.SetName(PlayerName, (success, valid, name) =>
        {
            if (!success)
            {
                ShowMessage (string.Empty, "error/backend", null, true);
            }
            else if (!valid)
            {
                ShowMessage (string.Empty, "error/namerefused", null, true);
            }
            else
            {
                PersistentState.Instance.Name = name;
                PersistentState.Instance.Persist ();
                Close ();
            }
        });
    }

    protected void Backend_OnConnectivityChanged(bool hasConnection)
    {
        // The argument is ignored and Backend.IsConnected is read directly.
        if (!Backend.IsConnected)
        {
            Close();
        }
    }
}
