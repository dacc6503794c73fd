/*
 * Draws a debug overlay with one button for each clip on the attached Animation, and plays that
 * clip when its button is pressed.
 */
using UnityEngine;

[RequireComponent(typeof(Animation))]
public sealed class AnimationTest : MonoBehaviour {
  #region Unity lifecycle

  private void OnGUI() {
    foreach (AnimationState state in GetComponent<Animation>()) {
      if (GUILayout.Button("Play " + state.name)) {
        GetComponent<Animation>().Play(state.name);
      }
    }
  }

  #endregion
}
