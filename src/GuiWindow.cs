/*
 * Builds a full-size GUI element from a GuiSetup tree and keeps it hidden until it is opened. Open
 * attaches the window to its page, brings it to the front and raises the opening and opened events
 * around that step. Close detaches it and raises the closed event. A window counts as open only
 * while the page is its parent. Message requests are passed to OnShowMessage subscribers only
 * while the window is visible.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

abstract class GuiWindow : GuiElement
{
	protected Dictionary<string, GuiElement> windowContent;

	protected GuiPage page;

	internal delegate void ShowMessageEventHandler(object sender, string title, string message, TextGuiContentPlaceholderReplacer replacer, string buttonText, EventHandler ButtonClickHandler, bool isError);

	internal event ShowMessageEventHandler OnShowMessage;

	internal event EventHandler OnOpening;

	internal event EventHandler OnOpened;

	internal event EventHandler OnClosed;

	internal GuiWindow(GuiPage page, GuiSetup guiSetup)
	{
		SizeRelParent = Vector2.one;
		PositionRelParent = Vector2.zero;

		windowContent = new Dictionary<string, GuiElement>();
		// InstantiateTree fills windowContent through its out parameter, so subclasses look up the
		// tree's elements by the names this map holds.
		GuiElement windowContentRoot = guiSetup.InstantiateTree(out windowContent);
		this.Name = windowContentRoot.Name;
		AddChild(windowContentRoot);

		this.page = page;

		Visible = false;
		WantsMouseEvents = false;
	}

	internal virtual void Open()
	{
		// Reopening a window that is already open only brings it to the front and raises no
		// events, but the open sound still plays in both cases.
		if (!IsOpen())
		{
			if (OnOpening != null)
			{
				OnOpening(this, null);
			}
			page.AddChild(this);
			page.BringToFront(this);
			if (OnOpened != null)
			{
				OnOpened(this, null);
			}
		}
		else
		{
			page.BringToFront(this);
		}

		Visible = true;
		GuiManager.Instance.PlayGuiSound(GuiManager.Instance.windowOpenSound);
	}

	internal virtual void Close()
	{
		if (!IsOpen())
		{
			return;
		}
		page.RemoveChild(this);
		Visible = false;

		if (OnClosed != null)
		{
			OnClosed(this, null);
		}
	}

	internal bool IsOpen()
	{
		// Open state is judged by parent identity, so detaching the window through any other path
		// also counts as closed.
		return ReferenceEquals(Parent, page);
	}

	public void CleanUp()
	{
		dispose();
	}

	protected virtual void dispose()
	{
	}

	protected void ShowMessage(string title, string message, TextGuiContentPlaceholderReplacer replacer, bool isError)
	{
		// Requests made while the window is hidden are dropped silently.
		if (Visible && OnShowMessage != null)
		{
			OnShowMessage(this, title, message, replacer, null, null, isError);
		}
	}

	protected void ShowMessage(string title, string message, TextGuiContentPlaceholderReplacer replacer, string buttonText, EventHandler clickHandler, bool isError)
	{
		if (Visible && OnShowMessage != null)
		{
			OnShowMessage(this, title, message, replacer, buttonText, clickHandler, isError);
		}
	}
}
