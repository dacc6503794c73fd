/*
 * Picker for drones before a run. Each Boost button toggles a drone on Player. The first selected
 * drone is free and each further drone costs ShopPrices.DronePrice. Labels, the total and the
 * selection limit follow from selectedDronesCount and firstSelectedDroneIdx. Start charges the
 * total, logs the purchase, persists the state, closes the window and raises OnStart. Elements are
 * found by name per prototype index i, as "Boost" + i + "_Button" and so on.
 */
using UnityEngine; 

sealed class DroneSelectionWindow : GuiWindow
{
    /// <summary>
    /// -1 while nothing is selected. The drone at this index is the one shown as free.
    /// </summary>
    private int firstSelectedDroneIdx = -1;
    private int selectedDronesCount;
    private int totalPrice;

    internal event System.EventHandler OnPremiumButtonClicked;
    internal event System.EventHandler OnStart;

    internal DroneSelectionWindow(GuiPage page, GuiSetup guiSetup) : base(page, guiSetup)
    {
        (this.windowContent["PremiumBalance_Label"].Content as TextGuiContent).Text = PersistentState.Instance.Premium.ToString("###,###,###,###,##0");

        for (int i = 0; i < Player.Instance.dronePrototypes.Length; i++)
        {
            (this.windowContent["Boost" + i + "_Button"].GetBehaviour() as ButtonBehaviour).Active = false;
            this.windowContent["Boost" + i + "_Button"].OnClicked += new GuiElement.MouseButtonEventHandler(onBoostClicked);
            this.windowContent["Boost" + i + "_Button"].UserData = i;
            // The price label's UserData holds the price that its placeholder replacer prints.
            this.windowContent["Boost" + i + "Price_Label"].UserData = 0;
            (this.windowContent["Boost" + i + "Price_Label"].Content as TextGuiContent).replacers.Add(new TextGuiContentPlaceholderReplacer(delegate(GuiElement Container, string origText)
            {
                return ((int)Container.UserData).ToString();
            }));
        }
        refreshDroneLabels();
        this.windowContent["Pricing_Content"].Visible = false;

        windowContent["Premium_Button"].OnClicked += new GuiElement.MouseButtonEventHandler(premiumButton_OnClicked);
        windowContent["Start_Button"].OnClicked += new GuiElement.MouseButtonEventHandler(startButton_OnClicked);

        PersistentState.Instance.OnChanged += new System.EventHandler(PersistentState_OnChanged);
    }

    protected override void dispose()
    {
        base.dispose();
        PersistentState.Instance.OnChanged -= new System.EventHandler(PersistentState_OnChanged);
    }

    void PersistentState_OnChanged(object sender, System.EventArgs e)
    {
        (this.windowContent["PremiumBalance_Label"].Content as TextGuiContent).Text = PersistentState.Instance.Premium.ToString("###,###,###,###,##0");
    }

    void refreshDroneLabels()
    {
		for (int i = 0; i < Player.Instance.dronePrototypes.Length; i++)
		{
            int droneCost;

            // Before any selection every drone shows as free. Once drone 2 is the first selected,
            // drone 2 shows free and every other drone shows DronePrice.
            if ((selectedDronesCount > 0) && (firstSelectedDroneIdx != i))
            {
                droneCost = ShopPrices.DronePrice;
            }
            else
            {
                droneCost = 0;
            }

            windowContent["Boost" + i + "Price_Label"].UserData = droneCost;
            (this.windowContent["Boost" + i + "Price_Label"].Content as TextGuiContent).InvalidateText();

            windowContent["Boost" + i + "Price_Icon"].Visible = droneCost > 0;
            windowContent["Boost" + i + "Price_Label"].Visible = droneCost > 0;
            windowContent["Boost" + i + "Free_Label"].Visible = droneCost == 0;
		}

        totalPrice = calculateDronePriceTotal();
        windowContent["Pricing_Content"].Visible = totalPrice > 0;
        if (totalPrice > 0)
        {
            (this.windowContent["TotalPrice_Label"].Content as TextGuiContent).Text = totalPrice + string.Empty;
        }
    }

    void premiumButton_OnClicked(GuiElement sender, int button, Vector3 localPos, bool down)
    {
        if (OnPremiumButtonClicked != null)
        {
            OnPremiumButtonClicked(this, null);
        }
    }

    void startButton_OnClicked(GuiElement sender, int button, Vector3 localPos, bool down)
    {
        string droneSet = string.Empty;

        // A bit mask of the active drones. For example, drones 0 and 2 give droneSet "02", flag 5
        // and log id 205.
        int flag = 0;
        for (int i = 0; i < Player.Instance.dronePrototypes.Length; i++)
        {
            if((windowContent["Boost" + i + "_Button"].GetBehaviour() as ButtonBehaviour).Active)
            {
                droneSet += i;
                flag |= 1 << i;
            }
        }

        if(droneSet == string.Empty)
        {
            droneSet = "empty";
        }

        // The log records the negative total before the balance is reduced.
        PersistentState.Instance.StorePendingIngamePurchaseLog(System.Guid.NewGuid(), Utils.GetUnixTimestamp(), 200 + flag, "Drone set " + droneSet, -totalPrice);
        PersistentState.Instance.Premium -= totalPrice;

		if (PersistentState.Instance.Premium < 0)
		{
			Debug.LogError ("Paid more than we have. This is an error and must be fixed!");
		}

        PersistentState.Instance.Persist();
        // The window closes before OnStart is raised.
        Close();
        if (OnStart != null)
        {
            OnStart(this, null);
        }
    }

    void onBoostClicked(GuiElement sender, int button, Vector3 localPos, bool down)
    {
        int i = (int)sender.UserData;
        var boolSel = (windowContent["Boost" + i + "_Button"].GetBehaviour() as ButtonBehaviour).Active;
        if (boolSel)
        {
            selectedDronesCount--;
            (windowContent["Boost" + i + "_Button"].GetBehaviour() as ButtonBehaviour).Active = false;
            Player.Instance.DestroyDrone(i);

            // Deselecting the free drone moves the free slot to the lowest-index drone still
            // active.
            if (firstSelectedDroneIdx == i)
            {
                refreshFirstSelectedDroneIdx();
            }

            refreshDroneLabels();
        }
        else if (canSelectMoreDrones())
        {
            selectedDronesCount++;
            (windowContent["Boost" + i + "_Button"].GetBehaviour() as ButtonBehaviour).Active = true;
            Player.Instance.SpawnDrone(i);

            if (firstSelectedDroneIdx == -1)
            {
                firstSelectedDroneIdx = i;
            }

            refreshDroneLabels();
        }
        else
        {
            // The message offers a buy-premium action using the handlers OnPremiumButtonClicked
            // holds at this moment.
            ShowMessage(string.Empty, "error/premium", null, "general/buypremium", OnPremiumButtonClicked, true);
        }
    }

    void refreshFirstSelectedDroneIdx()
    {
        for (int i = 0; i < Player.Instance.dronePrototypes.Length; i++)
        {
            if ((windowContent["Boost" + i + "_Button"].GetBehaviour() as ButtonBehaviour).Active)
            {
                firstSelectedDroneIdx = i;
                return;
            }
        }

        firstSelectedDroneIdx = -1;
    }

    int calculateDronePriceTotal()
    {
        // One drone is free. For example, 3 selected at a price of 50 gives 100, and 0 or 1
        // selected gives 0.
        return System.Math.Max(0, (selectedDronesCount - 1) * ShopPrices.DronePrice);
    }

    bool canSelectMoreDrones()
    {
        // Counts one more drone for a trial total, then restores the count before returning.
        this.selectedDronesCount++;
        var result = calculateDronePriceTotal() <= PersistentState.Instance.Premium;
        this.selectedDronesCount--;
        return result;
    }
} 
