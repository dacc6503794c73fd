/*
 * Fits the game into an area no wider than three quarters of the screen height and centres it
 * horizontally. UpdateScreenParams recomputes the size, viewport, offset and border flag from the
 * Screen size on every call. It raises OnChanged only when that size differs from the previous
 * call, including the first call.
 */
using UnityEngine;

internal static class PlatformScreen {

	private const float MaxAspectRatio = 0.75f;
	
	public static Rect GameViewport { get; private set; }

	public static int GameWidth { get; private set; }
	
	public static int GameHeight { get; private set; }

	public static float GameAspectRatio { get; private set; }

	public static Vector3 GameScreenOffset { get; private set; }

	public static bool ClearScreenBordersRequired { get; private set; }

	public static event PlatformScreenChanged OnChanged;

	internal static void UpdateScreenParams() {

		GameHeight = Screen.height;
		GameWidth = Screen.width;

		// Example: a 1920x1080 screen allows 810 pixels of width, leaving 555 pixels on each side,
		// a viewport starting near 0.289 and 0.422 wide, and borders to clear.
		if(GameWidth > (GameHeight * MaxAspectRatio)) {
			// Determine screen constraints.
			GameWidth = Mathf.RoundToInt(GameHeight * MaxAspectRatio);
			int offsetLeft = (Screen.width - GameWidth) / 2;
			float viewportOffset = ((float)offsetLeft / (float)Screen.width);

			// Apply screen constraints.
			GameViewport = new Rect(viewportOffset, 0.0f, 1.0f - (2.0f * viewportOffset), 1.0f);
			GameScreenOffset = new Vector3 ((Screen.width - GameWidth) / 2, 0, 0);
			ClearScreenBordersRequired = true;
		} else {
			GameViewport = new Rect(0.0f, 0.0f, 1.0f, 1.0f);
			GameScreenOffset = Vector3.zero;
			ClearScreenBordersRequired = false;
		}

		GameAspectRatio = (float)GameWidth/(float)GameHeight;

		// Width and height are both tracked, so any resize raises the event.
		Vector2 newScreenParams = new Vector2(Screen.width, Screen.height);
		if (oldScreenParams != newScreenParams) {
			oldScreenParams = newScreenParams;
			if (OnChanged != null) {
				OnChanged ();
			}
		}
	}

	private static Vector2 oldScreenParams = Vector2.zero;
}
