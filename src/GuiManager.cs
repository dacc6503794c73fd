/*
 * Runs the single scene-wide GUI. Awake claims the static Instance, then creates and shows a page,
 * creates a popup window when PopupSetup is set, and loads the font. It then lets the subclass
 * build its windows, fits the camera and page to the screen, and hooks mouse input at GUI
 * priority. Subclasses supply building, per-frame work, cleanup and back navigation. Windows that
 * report opening and closing through the two window handlers share one stack, so only the top one
 * is open and closing it reopens the one below. After the camera renders, the page is drawn in
 * orthographic space, with a cursor quad on top when it is shown.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class GuiManager : MonoBehaviour
{
    public float cursorSize = 0.05f;
    public string fontStandard40 = "standard40";
    public GuiSetup PopupSetup;
    public Material transparentMaterial;
    public Material opaqueMaterial;
    public CameraEvents guiCamera;
    public Material cursorMaterial;
    protected Font currentFontLarge;
    internal GuiPage page;
    protected float aspect;
    private bool isCursorVisible;
    public AudioSource guiAudioSource;
    public AudioClip clickSound;
    public AudioClip windowOpenSound;
    public AudioClip errorSound;
    /// <summary>
    /// The top entry is the window currently open; entries below it are closed but kept so they can
    /// be reopened in order.
    /// </summary>
    private Stack<GuiWindow> windowStack = new Stack<GuiWindow>();
    internal PopupWindow PopupWindow; 

    internal static GuiManager Instance { get; set; }
    public bool IsCursorVisible { get { return isCursorVisible; } }

    internal void window_OnShowPopup(object sender, string title, string message, TextGuiContentPlaceholderReplacer replacer, string buttonText, EventHandler clickHandler, bool isError)
    {
        if (isError && errorSound != null)
        {
            PlayGuiSound(errorSound);
        }
        this.PopupWindow.ShowMessage(sender, title, message, replacer, buttonText, clickHandler);
    }

    /// <summary>
    /// A second instance logs and returns before building or subscribing anything, which is why
    /// OnDestroy checks Instance before releasing anything.
    /// </summary>
    protected virtual void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Debug.LogError("There can only be one instance of GuiManager.");
            return;
        }
        aspect = PlatformScreen.GameAspectRatio;
        page = new GuiPage();
        page.Show();
        if (PopupSetup != null)
        {
            PopupWindow = new PopupWindow(page, PopupSetup);
        }
        
        selectFonts();
        buildGui();

        PlatformScreen.OnChanged += PlatformScreen_OnChanged;
        // Applied once here so the camera and page get the current size and not only later
        // changes.
        onScreenChanged();

        InputManager.Instance.RegisterMouseDownHandler(InputManagerPriority.Gui, onGuiMouseDown);
        InputManager.Instance.RegisterMouseUpHandler(InputManagerPriority.Gui, onGuiMouseUp);
        InputManager.Instance.RegisterMouseDragHandler(InputManagerPriority.Gui, onGuiMouseDrag);

        // The version handler shows its message through PopupWindow, which exists only when
        // PopupSetup is set.
        if (PopupSetup != null)
        {
            Backend.OnIncompatibleClientVersion += Backend_OnIncompatibleClientVersion;
        }
    }

    protected virtual void OnDestroy()
    {
        // A rejected duplicate built and registered nothing, so it must not release what the live
        // instance holds.
        if (Instance != this) return;
        Backend.OnIncompatibleClientVersion -= Backend_OnIncompatibleClientVersion;

        InputManager.Instance.UnregisterMouseDownHandler(InputManagerPriority.Gui);
        InputManager.Instance.UnregisterMouseUpHandler(InputManagerPriority.Gui);
        InputManager.Instance.UnregisterMouseDragHandler(InputManagerPriority.Gui);

        OnCleanUp();
        PlatformScreen.OnChanged -= PlatformScreen_OnChanged;
        Instance = null;
    }

    protected abstract void buildGui();
	protected abstract void OnUpdate();
	protected abstract void OnCleanUp();
    internal abstract bool NavigateBack();

    private void Update()
    {
        OnUpdate();
    }

    private void PlatformScreen_OnChanged()
    {
        onScreenChanged();
    }

    /// <summary>
    /// The sender is pushed first, and then the previous window is closed with its OnClosed
    /// detached. Otherwise window_OnClosed would pop the window just pushed and reopen the previous
    /// one.
    /// </summary>
    protected void window_OnOpening(object sender, EventArgs args)
    {
        GuiWindow previousWindow = null;
        if (windowStack.Count > 0)
        {
            previousWindow = windowStack.Peek();
        }

        windowStack.Push(sender as GuiWindow);
        if (previousWindow != null)
        {
            previousWindow.OnClosed -= window_OnClosed;
            previousWindow.Close();
            previousWindow.OnClosed += window_OnClosed;
        }
        
    }

    /// <summary>
    /// Pops the window that closed and reopens the new top. Its OnOpening is detached during Open
    /// so window_OnOpening does not push it a second time.
    /// </summary>
    protected void window_OnClosed(object sender, EventArgs args)
    {
        windowStack.Pop();
        if (windowStack.Count == 0)
        {
            return;
        }
        GuiWindow nextWindow = windowStack.Peek();
        if (nextWindow != null)
        {
            nextWindow.OnOpening -= window_OnOpening;
            nextWindow.Open();
            nextWindow.OnOpening += window_OnOpening;
        }
    }
    
    private void Backend_OnIncompatibleClientVersion(object sender, EventArgs e)
    {
        PopupWindow.ShowMessage(null, "error/title", "error/version", null, null, null);
    }

    internal GuiWindow GetCurrentWindow()
    {
        if (windowStack != null && windowStack.Count > 0)
        {
            return windowStack.Peek();
        }
        else
        {
            return null;
        }
    }

	/// <summary>
	/// Stopping the shared source first makes each call restart playback with the new clip; one
	/// source means one GUI sound at a time.
	/// </summary>
	internal void PlayGuiSound(AudioClip clip)
	{
        if (!PersistentState.Instance.SoundsEnabled || clip == null) return;
        guiAudioSource.Stop();
        guiAudioSource.clip = clip;
        guiAudioSource.Play();
    }

    public void ShowCursor()
    {
        isCursorVisible = true;
    }
    
    public void HideCursor()
    {
        isCursorVisible = false;
    }
    
    internal Font GetFont()
    {
        return currentFontLarge;
    }

    private void selectFonts()
    {
        currentFontLarge = Resources.Load("Fonts/" + fontStandard40, typeof(Font)) as Font;
    }

    private void onScreenChanged()
    {
        aspect = PlatformScreen.GameAspectRatio;
        guiCamera.GetComponent<Camera>().aspect = PlatformScreen.GameAspectRatio;
        guiCamera.GetComponent<Camera>().rect = PlatformScreen.GameViewport;
        page.OnScreenResolutionChanged(PlatformScreen.GameWidth, PlatformScreen.GameHeight);
    }
    
    /// <summary>
    /// Push and Pop keep the orthographic setup from reaching later rendering. The cursor is drawn
    /// after the page so it lies on top.
    /// </summary>
    protected void cameraEventProvider_OnPostRenderEvent(object sender, EventArgs e)
    {
        GL.PushMatrix();
        GL.LoadOrtho();
        page.Draw();
        if (isCursorVisible)
        {
            drawCursor();
        }
        GL.PopMatrix();
    }

    private void drawCursor()
    {
        // Scaling x by height over width makes the cursor square in pixels. For example, at
        // 1920x1080 the ratio is 0.5625, so with cursorSize 0.05 the quad is 0.028125 of the width
        // (54 px) by 0.05 of the height (54 px).
        var ratio = (float)Screen.height / (float)Screen.width;

        // Mouse pixels are scaled to the 0..1 space that LoadOrtho uses, so (960, 540) on a
        // 1920x1080 screen becomes (0.5, 0.5).
        var pos = Utils.MultiplyComponents(new Vector3(1.0f / Screen.width, 1.0f / Screen.height, 0.0f), InputManager.Instance.MousePosition);
        GL.Viewport(new Rect(0, 0, Screen.width, Screen.height));
        GL.LoadOrtho();
        var m = Matrix4x4.TRS(pos, Quaternion.identity, new Vector3(ratio * cursorSize, cursorSize, 1.0f));
        GL.MultMatrix(m);
        cursorMaterial.color = Color.white;
        cursorMaterial.SetPass(0);

        GL.Begin(GL.QUADS);
        for (var i = 0; i < 4; ++i)
        {
            GL.TexCoord(GuiContent.StandardQuadTex[i]);
            GL.Color(Color.gray);
            // Each vertex is shifted one unit down before the matrix scales it, which in screen
            // terms is one cursor height.
            GL.Vertex(GuiContent.StandardQuad[i] + Vector3.down);
        }
        GL.End();
    }

    /// <summary>
    /// Only the left button reaches the page. The position goes through the main camera's
    /// ScreenToViewportPoint, so the page sees viewport coordinates, and the page's result is
    /// returned to the input manager.
    /// </summary>
    private bool onGuiMouseDown(int button, Vector3 pos, InputDevice device)
    {
        if (button != 0) return false;
        pos = Camera.main.ScreenToViewportPoint(pos);
        var mousePosition = pos;
        return page.HandleMouseDown(button, mousePosition);
    }

    private bool onGuiMouseUp(int button, Vector3 pos, InputDevice device)
    {
        if (button != 0) return false;
        pos = Camera.main.ScreenToViewportPoint(pos);
        var mousePosition = pos;
        return page.HandleMouseUp(button, mousePosition);
    }

    /// <summary>
    /// Unlike down and up, drag always returns false, whatever the page does with the move.
    /// </summary>
    private bool onGuiMouseDrag(int button, Vector3 startPos, Vector3 currentPos, InputDevice device)
    {
        if (button != 0) return false;
        startPos     = Camera.main.ScreenToViewportPoint(startPos);
        currentPos   = Camera.main.ScreenToViewportPoint(currentPos);
        var mousePosition = currentPos;
        page.HandleMouseMove(button, mousePosition);
        return false;
    }
}
