/*
 * Shrinks the Fore child to the hitpoint fraction of the nearest Enemy above it, keeping its
 * texture in proportion, and holds the bar's world rotation at identity.
 */
using UnityEngine;

public class Lifebar : MonoBehaviour {
    public Color foreColor = Color.green;
    public Color backColor = Color.red;

    private GameObject back;
    private GameObject fore;
    public Enemy holder;

    private float startSizeX;
    private float startSizeXTex;

    private void Start() {
        fore = transform.Find("Fore").gameObject;
        back = transform.Find("Back").gameObject;

        fore.GetComponent<Renderer>().material.color = foreColor;
        back.GetComponent<Renderer>().material.color = backColor;

        // Start sizes are taken once, so later scaling is relative to them.
        startSizeX = fore.transform.localScale.x;
        startSizeXTex = fore.GetComponent<Renderer>().material.mainTextureScale.x;

        // The search starts at the parent; without an Enemy ancestor the bar logs an error and
        // deactivates itself.
        Transform parent = transform.parent;
        while (parent != null) {
            holder = parent.GetComponent<Enemy>();
            if (holder != null) {
                break;
            }

            parent = parent.parent;
        }

        if (holder == null) {
            Debug.LogError("Lifebar must be the child of an Enemy");
            gameObject.SetActive(false);
        }
    }

    private void LateUpdate() {
        // Hitpoints above the maximum leave the bar as drawn last.
        if (holder.MaxHitpoints < holder.Hitpoints) {
            return;
        }

        float percent = holder.Hitpoints / (holder.MaxHitpoints);
        // With startSizeX 1 and percent 0.6, the bar moves to x -2 and scales to 0.6.
        fore.transform.localPosition = new Vector3(-startSizeX * 5f * (1f - percent), fore.transform.localPosition.y, fore.transform.localPosition.z);
        fore.transform.localScale = new Vector3(startSizeX * percent, fore.transform.localScale.y, fore.transform.localScale.z);

        fore.GetComponent<Renderer>().material.mainTextureScale = new Vector2(startSizeXTex * percent, fore.GetComponent<Renderer>().material.mainTextureScale.y);
        transform.rotation = Quaternion.identity;
    }
}
