/*
 * Shows a menu of three gun-set buttons and a consumable button, placed next to the player in
 * viewport space. The constructor sets each button's icon and stores its index, and hooks up the
 * mouse handlers. Open subscribes to screen-setup changes and computes the border thresholds from
 * the aspect ratio. It then places the menu and refreshes the level labels. Close unsubscribes
 * again. A gun press reports its index through OnGunSetSelected, and a consumable press raises
 * OnConsumableFired.
 */
using System;
using UnityEngine;

sealed class GunSelectionMenu : GuiWindow
{
	private const float sideBorderMargin = 0.25f;
	private const float sideBorderClampMargin = 0.1f;
	/// <summary>
	/// These four thresholds are scaled by PlatformScreen.GameAspectRatio and stay zero until the
	/// screen-setup handler first runs.
	/// </summary>
	private float topBorderY;
	private float topBorderClampY;
	private float bottomBorderY;
	private float bottomBorderClampY;

	internal event EventHandler OnConsumableFired;

	internal OnGunSetSelectedHandler OnGunSetSelected;
	
	internal GunSelectionMenu(GuiPage page, GuiSetup guiSetup)
		: base(page, guiSetup)
	{
		// The loop needs buttons named Gun0 to Gun2 and at least three entries in
		// Player.Instance.gunSets.
		for (int gunSetIdx = 0; gunSetIdx < 3; gunSetIdx++)
		{
			(windowContent["Gun" + gunSetIdx + "_Button"].Content as TextureGuiContent).Texture = Player.Instance.gunSets[gunSetIdx].Icon;
			(windowContent["Gun" + gunSetIdx + "_Button"].Content as TextureGuiContent).TexRect = new Rect(0f, 0f, 1f, 1f);
			// The index stored here is cast back to int in OnGunSelected.
			windowContent["Gun" + gunSetIdx + "_Button"].UserData = gunSetIdx;
			windowContent["Gun" + gunSetIdx + "_Button"].OnMouseDown += OnGunSelected;
			// Both the down and the up handler lead to OnGunSelected, so one click reports the
			// selection twice.
			windowContent["Gun" + gunSetIdx + "_Button"].OnMouseUp += OnGunSelected;
		}

		windowContent["Consumable_Button"].Visible = false;
		windowContent["Consumable_Button"].OnMouseDown += OnConsumableSelected;
	}

	internal override void Open()
	{
		base.Open();
		// Close removes this handler, and a repeated Open replaces it; the direct call below fills
		// the bounds before the first SetPosition.
		LevelScreenControl.Instance.OnScreenSetupChangedEvent -= LevelScreenControl_OnScreenSetupChangedEvent;
		LevelScreenControl.Instance.OnScreenSetupChangedEvent += LevelScreenControl_OnScreenSetupChangedEvent;
		LevelScreenControl_OnScreenSetupChangedEvent(null, null);
		SetPosition();
		// The stored level is zero-based, so a gun set at level 2 out of 5 shows as "3/5".
		for (int gunSetIdx = 0; gunSetIdx < 3; gunSetIdx++)
		{
			(windowContent["Gun" + gunSetIdx + "_Label"].Content as TextGuiContent).Text = (Player.Instance.gunSetLevels[gunSetIdx] + 1) + "/" + Player.Instance.gunSets[gunSetIdx].Levels;
		}
	}

	void LevelScreenControl_OnScreenSetupChangedEvent(object sender, EventArgs e)
	{
		// For example, an aspect ratio of 0.5 gives top 0.7, top clamp 0.8, bottom 0.1 and bottom
		// clamp 0.05.
		topBorderY = 1f - 0.6f * PlatformScreen.GameAspectRatio;
		topBorderClampY = 1f - 0.4f * PlatformScreen.GameAspectRatio;
		bottomBorderY = 0.2f * PlatformScreen.GameAspectRatio;
		bottomBorderClampY = 0.1f * PlatformScreen.GameAspectRatio;
	}

	internal override void Close()
	{
		LevelScreenControl.Instance.OnScreenSetupChangedEvent -= LevelScreenControl_OnScreenSetupChangedEvent;
		base.Close();
	}

	internal void SetConsumable(int amount, Texture2D icon)
	{
		// The button is hidden whenever no consumable name is set, and in that case amount and
		// icon are ignored.
		if (Player.Instance.consumableName != null)
		{
			(windowContent["Consumable_Label"].Content as TextGuiContent).Text = amount + "";
			(windowContent["Consumable_Icon"].Content as TextureGuiContent).Texture = icon;

			windowContent["Consumable_Button"].Visible = true;
		}
		else
		{
			windowContent["Consumable_Button"].Visible = false;
		}
	}

	private void SetPosition()
	{
		Vector3 guiPosition = Camera.main.WorldToViewportPoint(Player.Instance.transform.position + Player.Instance.GunMenuOffset);

		// The x value is clamped to the range 0.1 to 0.9, so a player at 0.95 is drawn at 0.9. The
		// 0.25 side margin can still trigger.
		guiPosition.x = Mathf.Min(Mathf.Max(guiPosition.x, 0.1f), 0.9f);
		guiPosition.y = Mathf.Min(Mathf.Max(guiPosition.y, bottomBorderClampY), topBorderClampY);

		// This converts the viewport point to an offset from the centre, so (0.9, 0.5) becomes
		// (0.4, 0).
		PositionRelParent = guiPosition - new Vector3(0.5f, 0.5f, 0f);

		bool leftborder = guiPosition.x < sideBorderMargin;
		bool rightborder = guiPosition.x > 1f - sideBorderMargin;
		bool topBorder = guiPosition.y > topBorderY;
		bool bottomBorder = guiPosition.y < bottomBorderY;

		// Every button is reset to its default slot on each call, so a placement chosen near an
		// edge does not carry over.
		windowContent["Gun0_Button"].PositionRelParent = windowContent["Gun0_Pos"].PositionRelParent;
		windowContent["Gun1_Button"].PositionRelParent = windowContent["Gun1_Pos"].PositionRelParent;
		windowContent["Gun2_Button"].PositionRelParent = windowContent["Gun2_Pos"].PositionRelParent;
		windowContent["Consumable_Button"].PositionRelParent = windowContent["Consumable_Pos"].PositionRelParent;

		// Near the right edge, Gun2 moves below the menu, or to its left when also near the
		// bottom. Near the left edge, Gun1 moves below, or to its right when also near the bottom.
		if (rightborder) windowContent["Gun2_Button"].PositionRelParent = windowContent[bottomBorder ? "Alt_Pos_Left" : "Alt_Pos_Bottom"].PositionRelParent;
		else if (leftborder) windowContent["Gun1_Button"].PositionRelParent = windowContent[bottomBorder ? "Alt_Pos_Right" : "Alt_Pos_Bottom"].PositionRelParent;

		// Near the top, the consumable moves away from that edge and from whichever side edge is
		// also close.
		if (topBorder)
		{
			if (leftborder) windowContent["Consumable_Button"].PositionRelParent = windowContent["Alt_Pos_Right"].PositionRelParent;
			else if (rightborder) windowContent["Consumable_Button"].PositionRelParent = windowContent["Alt_Pos_Left"].PositionRelParent;
			else windowContent["Consumable_Button"].PositionRelParent = windowContent["Alt_Pos_Bottom"].PositionRelParent;
		}
	}

	private void OnGunSelected(GuiElement sender, int button, Vector3 localPos, bool down)
	{
		if (OnGunSetSelected != null)
			OnGunSetSelected((int)sender.UserData);
	}

	private void OnConsumableSelected(GuiElement sender, int button, Vector3 localPos, bool down)
	{
		if (OnConsumableFired != null)
		{
			OnConsumableFired(this, null);
		}
	}
}
