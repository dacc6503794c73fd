/*
 * Name-entry dialog, prefilled with the stored name. Accepting requires at least 3 characters,
 * closes without a backend call if the name is unchanged, and otherwise asks the backend and
 * stores the name it accepts. Closing reports whether the name changed to the registered callback
 * and then destroys the dialog.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ChangeName : MonoBehaviour
{
	public TMP_InputField inputField;
	public TextMeshProUGUI errorMsg;
	public GameObject closeBtn;

	public delegate void NameEntered(bool nameChanged);
	private NameEntered saveCallback;

	// Use this for initialization
	void Start() 
	{
		inputField.text = PersistentState.Instance.Name;
	}

	public void RegisterCallback(NameEntered toSave, bool hideClose = false)
	{
		if (hideClose)
			closeBtn.SetActive(false);
		saveCallback = toSave;
	}

	public void CloseNameChange(bool changed = false)
	{
		if (saveCallback != null)
			saveCallback(changed);
		// The dialog is destroyed only after the callback has run.
		DestroyImmediate(this.gameObject);
	}

	public void AcceptNameChange()
	{
		string newName = inputField.text;
		// For example, "Al" shows the too-short message and keeps the dialog open.
		if (inputField.text.Length < 3)
		{
			errorMsg.text = Localization.Instance.GetLocaText("error/nameshort");
			return;
		}
		if (newName == PersistentState.Instance.Name)
		{
			CloseNameChange();
			return;
		}

		Backend.SetName(newName, (success, valid, name) =>
		{
			if (!success)
			{
				errorMsg.text = Localization.Instance.GetLocaText("error/backend");
			}
			else if (!valid)
			{
				errorMsg.text = Localization.Instance.GetLocaText("error/namerefused");
			}
			else
			{
				// The name returned by the backend is stored, not the text that was typed.
				PersistentState.Instance.Name = name;
				PersistentState.Instance.Persist();
				CloseNameChange(true);
			}
		});
	}
}
