/*
 * Debug GUI that records fixed screen rectangles in Start, so other code can ask whether the mouse
 * lies inside one of them. Its OnGUI only swaps in its own skin for an empty layout group, then
 * puts the previous skin back.
 */
using System;
using UnityEngine;

public enum PlayerTouchControlType {
  Joystick,
  Direct,
  /// <summary>
  /// Hidden in the Inspector; Count comes after the two real control types.
  /// </summary>
  [HideInInspector]
  Count,
}

public sealed class TestGUI : MonoBehaviour {
  #region Inspector data

  public GUISkin skin;

  #endregion

  /// <summary>
  /// Flips the mouse y to measure from the top, as GUI rectangles do, before testing the
  /// rectangles. Needs Start to have filled guiRects first.
  /// </summary>
  internal static bool GUIDidConsumeMouseDown() {
    var mousePos = (Vector2)Input.mousePosition;
    mousePos.y = Screen.height - Input.mousePosition.y;
    foreach (var guiRect in guiRects) {
      if (guiRect.Contains(mousePos)) {
        return true;
      }
    }
    return false;
  }

	private static Rect[] guiRects;

	private FPSTracker fpsTracker;

  #region Unity lifecycle

  /// <summary>
  /// Rectangles are built from the screen size at Start and are not updated later.
  /// </summary>
  private void Start() {
		this.fpsTracker = this.GetComponent<FPSTracker>();

		// GUI bools for mousedowns
		guiRects = new Rect[5];
		// controls guiRects[0]
		guiRects[0] = new Rect(0, Screen.height - 150, 150, 150);
		// debug button guiRects[1]
		guiRects[1] = new Rect(Screen.width - 100, Screen.height - 100, 100, 100);
		// losebox
		guiRects[2] = new Rect(-Screen.width / 2f, -100, 350, 200);
		// losebox x
		guiRects[3] = new Rect(guiRects[2].x + guiRects[2].width - 30, guiRects[2].y - 30, 60, 60);
		// CHEAT MENU
		guiRects[4] = new Rect(guiRects[2].x - 60, guiRects[2].y - 60, 120, 120);

  }

  private void OnGUI() {
    // The previous skin is restored at the end so later OnGUI code keeps its own look.
    var curGuiSkin = GUI.skin;
    GUI.skin = this.skin;

		GUILayout.BeginHorizontal ();
		GUILayout.EndHorizontal ();

    GUI.skin = curGuiSkin;
  }

  #endregion
}
