/*
 * Logs the public fields a, b and c to the console at most every 0.3 seconds of game time.
 */
using UnityEngine;

public class GuiAnimationTest : MonoBehaviour {
    public float a;
    public float b;
    public float c;

    private float nextLogTime = 0;

    void Start() {
    }
    
    void Update() {
        if (Time.time > nextLogTime) {
            nextLogTime = Time.time + 0.3f ;
            Debug.Log("a: " + a + ", b: " + b + ", c: " + c);
        }
    }
}
