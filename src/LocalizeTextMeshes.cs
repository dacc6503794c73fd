using UnityEngine;
using System;

/// <summary>
/// This was the original script that was attached to GameObjects with a TextMesh component to provide simple localization support. It only works with non-UI text.
/// UI text components (and Text Mesh Pro) are localized with LocalizeText.
/// </summary>
public sealed class LocalizeTextMeshes : MonoBehaviour
{
    /// <summary>
    /// The TextMesh Components to be localized.
    /// NOTE: Must have at least the same size as LokaKeys
    /// </summary>
    public TextMesh[] TextMeshes;

    /// <summary>
    /// The loka keys to be used on their corresponding index matched TextMeshes and LokalizeIndices indices
    /// NOTE: Must be the same size as TextMeshes and LokalizeIndices.
    /// </summary>
    public string[] LokaKeys;

    /// <summary>
    ///  Indicates if time at specified index should be localized.
    /// NOTE: Must have the same size as TextMeshes and LokaKeys.
    /// </summary>
    public bool[] LokalizeIndices;

    private void Awake()
    {
        // Subscribed in Awake and removed in OnDestroy, so the handler stays attached for the
        // component's whole life.
        Localization.Instance.OnLocalizationChanged += localization_OnChanged;
        localizeTextMeshes();
    }

    private void OnDestroy()
    {
        Localization.Instance.OnLocalizationChanged -= localization_OnChanged;
    }

    internal void SetText(string text, int index)
    {
        // Only the upper bound is checked; a negative index is not caught here.
        if (index >= TextMeshes.Length)
        {
            Debug.LogWarning("Failed to set localized text for text mesh: index out of bounds");
            return;
        }

        // The incoming text is stored as a key, so it is looked up again on every language change.
        LokaKeys[index] = text;

        localizeTextMeshes();
    }

    private void localization_OnChanged(object sender, EventArgs args)
    {
        localizeTextMeshes();
    }

    private void localizeTextMeshes()
    {
        // Loops over TextMeshes, so LokalizeIndices and LokaKeys need at least as many entries.
        for (int i = 0; i < TextMeshes.Length; i++)
        {
            // Unity's bool conversion skips entries that were never set or have been destroyed.
            if (LokalizeIndices[i] && TextMeshes[i])
            {
                TextMeshes[i].text = Localization.Instance.GetLocaText(LokaKeys[i]);
            }
        }
    }
}
