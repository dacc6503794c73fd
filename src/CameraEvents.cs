/*
 * Relays the camera's pre-render and post-render callbacks to subscribed handlers, passing itself
 * as sender and null event arguments.
 */
using System;
using UnityEngine;

public sealed class CameraEvents : MonoBehaviour
{
    internal event EventHandler OnPreRenderEvent;
    internal event EventHandler OnPostRenderEvent;
	
    void OnPreRender()
    {
        if (OnPreRenderEvent != null)
            OnPreRenderEvent(this, null);
    }
	
    void OnPostRender()
    {
        if (OnPostRenderEvent != null)
            OnPostRenderEvent(this, null);
    }
}
