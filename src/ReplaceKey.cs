/*
 * At start, sets the attached TextMeshPro label to the localized text for keyName. If the
 * localization singleton does not exist yet, it waits until the end of the frame and then sets the
 * text.
 */
using UnityEngine;

public class ReplaceKey : MonoBehaviour {

    public string keyName;
	void Start () {
        if (Localization.Instance != null)
        {
            GetComponent<TMPro.TextMeshProUGUI>().text = Localization.Instance.GetLocaText(keyName);
        }
        else
        {
            StartCoroutine(WaitAFrame());
        }
	}

    System.Collections.IEnumerator WaitAFrame()
    {
        yield return new WaitForEndOfFrame();
        GetComponent<TMPro.TextMeshProUGUI>().text = Localization.Instance.GetLocaText(keyName);
    }

    void Update () {
		
	}
}
