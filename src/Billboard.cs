/*
 * Each late frame points this object against the main camera's view direction, using the camera's
 * up.
 */
using UnityEngine;

public class Billboard : MonoBehaviour {
    private void LateUpdate() {
        transform.LookAt(transform.position + Camera.main.transform.rotation * Vector3.back, Camera.main.transform.rotation * Vector3.up);
    }
}
