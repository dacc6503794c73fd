/*
 * Toggles a game pause with the P key and disables mouse input while paused.
 */
using UnityEngine;

public class ScreenshotHelper : MonoBehaviour
{
    private float timeScale;
    private bool paused;

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.P))
        {
            if (paused)
            {
                Time.timeScale = timeScale;
                Debug.Log("ScreenshotHelper - Resume Game");
            }
            else
            {
                // Saves the current scale so that resuming restores it, rather than forcing normal
                // speed.
                this.timeScale = Time.timeScale;
                Time.timeScale = 0;
                Debug.Log("ScreenshotHelper - Pause Game");
            }
            paused = !paused;
            InputManager.Instance.DisableMouse(paused);
        }
    }
}
