/*
 * Declares frame-rate fields, a 0.5 interval and an event; no code here sets or raises them.
 */
using System;
using UnityEngine;

public sealed class FPSTracker : MonoBehaviour {
    private float accum = 0.0f;
    private int frames;
    private float timeleft;

    public float updateInterval = 0.5f;

    internal event EventHandler OnFpsUpdated;
    private float fps = 0.0f;
}
