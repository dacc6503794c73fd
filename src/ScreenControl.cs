/*
 * An abstract base requiring screen aspect ratio and top and bottom center points; its
 * setup-changed helper has an empty body.
 */
using UnityEngine;

public abstract class ScreenControl : MonoBehaviour {
	internal abstract float GetScreenAspectRatio();

	internal abstract Vector3 GetScreenBottomCenter();

	internal abstract Vector3 GetScreenTopCenter();

	// Internals
	protected void fireOnScreenSetupChangedEvent()
	{}
}
