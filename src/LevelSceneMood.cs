/*
 * Drives a single mood light: Update moves the scene color along a fade from the last to the next
 * color, and shows the alert color instead while a flash is active. NaN in moodLightFade means no
 * fade is running. Awake registers the first instance as Instance; later ones log an error and
 * leave it in place.
 */
using UnityEngine;

public sealed class LevelSceneMood : MonoBehaviour {
    internal static LevelSceneMood Instance { get; private set; }
    public Light moodLight;
    internal Color sceneMoodLightColor;
    public Color alertFlashColor = Color.red;
    public float alertFlashDuration = 0.5f;
    public float moodLightFadeSpeed = 0.1f;

    private float alertFlashResetTime = 0;
    private Color lastMoodLightColor;
    private Color currentMoodLightColor;
    private float moodLightFade;

    private void Awake() {
        if (Instance == null) {
            Instance = this;
        } else {
            Debug.LogError("There can not be more than one instance of LevelSceneMood");
        }
    }

    private void OnDestroy() {
        if (Instance == this) {
            Instance = null;
        }
    }

    private void Update() {
        if (!float.IsNaN(moodLightFade)) {
            // Fade speed is progress per second, so 0.1 takes 10 seconds.
            moodLightFade += Time.deltaTime * moodLightFadeSpeed;
            if (moodLightFade >= 1f) {
                moodLightFade = float.NaN;
                sceneMoodLightColor = currentMoodLightColor;
            } else {
                sceneMoodLightColor = Color.Lerp(lastMoodLightColor, currentMoodLightColor, moodLightFade);
            }
        }

        if (alertFlashResetTime > Time.time) {
            moodLight.color = alertFlashColor;
        } else {
            moodLight.color = sceneMoodLightColor;
        }
    }

    internal void FlashAlert() {
        alertFlashResetTime = Time.time + alertFlashDuration;
        moodLight.color = alertFlashColor;
    }

    internal void SetStartColor(Color color) {
        sceneMoodLightColor = color;
        // Stops any running fade; a later FadeTo starts from this color, the one on screen.
        moodLightFade = float.NaN;
    }

    internal void FadeTo(Color nextColor) {
        if (currentMoodLightColor != nextColor) {
            // The fade starts from the color now shown, even mid-fade, and a repeated target is
            // ignored so it does not restart.
            lastMoodLightColor = sceneMoodLightColor;
            currentMoodLightColor = nextColor;
            moodLightFade = 0;
        }
    }
}
