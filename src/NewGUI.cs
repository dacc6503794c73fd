/*
 * Drives the start screen's main menu, settings menu, help panel and highscore panel, switching
 * between them by activating and deactivating their GameObjects. Each settings toggle writes
 * PersistentState, persists it and restarts SetSettingsLabels, which redraws every label from the
 * stored values at the end of the frame. The highscore panel shows one of three Backend lists,
 * chosen by currentHighscoreType, and rebuilds its rows on each switch and whenever Backend
 * reports league data while the panel is open. Backend events are subscribed in Start and removed
 * in OnDestroy.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class NewGUI : MonoBehaviour
{
	// Public
	public StartScreenSceneState startScene;

	public GameObject mainMenu;
	public GameObject settingsMenu;

	public Sprite inactiveBtnSprite;
	public Sprite activeBtnSprite;

	public GameObject helpPanel;
	public GameObject[] itemScale;
	
	public Button highscoreBtn;
	public TextMeshProUGUI helpRankText;

	/// <summary>
	/// Slots: 0 sound, 1 music, 2 quality, 3 name change, 4 push notifications. settingButtonImgs
	/// uses only 0, 1 and 4.
	/// </summary>
	public TextMeshProUGUI[] settingsBtnLabels;
	public Image[] settingButtonImgs;

	public Button nameChangeBtn;
	public TextMeshProUGUI nameChangeLabel;
	public TextMeshProUGUI playerID;

	public GameObject changeNamePrefab;

	public GameObject highscorePanel;
	public TextMeshProUGUI highscoreTimer;
	public GameObject scoreContainer;
	public GameObject scorePrefab;
	public GameObject playerScorePrefab;
	/// <summary>
	/// Holds the rows made by RefreshHighscore; the next refresh destroys and clears them.
	/// </summary>
	private List<GameObject> createdPrefabs;

	/// <summary>
	/// 0 is the current league, 1 all time, 2 the last league; the field starts at 0.
	/// </summary>
	private int currentHighscoreType;
	public Sprite[] activeScoreSprites;
	public Image[] activeScoreHighlight;
	public Button showResultsBtn;

	public GameObject shopPrefab;

	public TextMeshProUGUI controlBtnLabel;

	// Private
	private GameObject shopInstance;

	/// <summary>
	/// The quality levels that ToggleDetails cycles through; the label switch in SetSettingsLabels
	/// names these same four.
	/// </summary>
	private int[] qualityLevels = new int[] { 0, 1, 3, 4 };

	// Methods
	private void Start() 
	{
		StartCoroutine(SetSettingsLabels());
		Backend.OnHighscoreLeagueReceived += OnHighscoreLeagueReceived;
		Backend.OnLastHighscoreLeagueReceived += OnLastHighscoreLeagueReceived;
		createdPrefabs = new List<GameObject>();
	}

	/// <summary>
	/// Passing true shows the main menu, false hides it.
	/// </summary>
	public void ShowMainMenu(bool hide)
	{
		mainMenu.SetActive(hide);
	}

	public void StartGame()
	{
		AppStateHolder.Instance.OnStartScreenEnded();
	}

	/// <summary>
	/// Rebuilds every settings label from PersistentState; called again on opening and after each
	/// toggle so the labels always follow the stored values (the player id arrives after Start).
	/// </summary>
	private IEnumerator SetSettingsLabels()
	{
		// Each call is its own coroutine, so fast repeated toggles queue several redraws. The last
		// one reflects the final stored state.
		yield return new WaitForEndOfFrame();
		helpRankText.text = Localization.Instance.GetLocaText("general/rank") + " 3";

		// Sounds
		if (PersistentState.Instance.SoundsEnabled) {
			settingButtonImgs[0].sprite = activeBtnSprite;
			settingsBtnLabels[0].text = Localization.Instance.GetLocaText("settings/on");
		}
		else {
			settingButtonImgs[0].sprite = inactiveBtnSprite;
			settingsBtnLabels[0].text = Localization.Instance.GetLocaText("settings/off");
		}

		// Music
		if (PersistentState.Instance.MusicEnabled) {
			settingButtonImgs[1].sprite = activeBtnSprite;
			settingsBtnLabels[1].text = Localization.Instance.GetLocaText("settings/on");
		}
		else {
			settingButtonImgs[1].sprite = inactiveBtnSprite;
			settingsBtnLabels[1].text = Localization.Instance.GetLocaText("settings/off");
		}

		// Quality
		switch (PersistentState.Instance.QualityLevel) {
			case 0:
				settingsBtnLabels[2].text = Localization.Instance.GetLocaText("settings/low");
				break;
			case 1:
				settingsBtnLabels[2].text = Localization.Instance.GetLocaText("settings/medium");
				break;
			case 3:
				settingsBtnLabels[2].text = Localization.Instance.GetLocaText("settings/high");
				break;
			case 4:
				settingsBtnLabels[2].text = Localization.Instance.GetLocaText("settings/ultra");
				break;
		}

		// Namechange
		settingsBtnLabels[3].text = Localization.Instance.GetLocaText("settings/namechange");
		string nameText = Localization.Instance.GetLocaText("settings/name");
		// Only the quoted form '%NAME%' is replaced, quotes included.
		nameText = nameText.Replace("'%NAME%'", PersistentState.Instance.Name);
		nameChangeLabel.text = nameText;

		// Push notifications
		if (PersistentState.Instance.PushNotificationsEnabled) {
			settingButtonImgs[4].sprite = activeBtnSprite;
			settingsBtnLabels[4].text = Localization.Instance.GetLocaText("settings/on");
		}
		else {
			settingButtonImgs[4].sprite = inactiveBtnSprite;
			settingsBtnLabels[4].text = Localization.Instance.GetLocaText("settings/off");
		}

		// Player ID
		playerID.text = PersistentState.Instance.PlayerId.ToString();

		//control scheme
		if(PersistentState.Instance.PlayerControlType == PlayerTouchControlType.Joystick)
		{
			string t = Localization.Instance.GetLocaText("settings/control_fast");
			t = t.Replace("%MULTIPLIER%", PersistentState.Instance.PlayerJoystickSensitivity.ToString());
			controlBtnLabel.text = t;
		}
		else
		{
			controlBtnLabel.text = Localization.Instance.GetLocaText("settings/control_direct");
		}
	}

	#region Settings
	public void OpenSettings()
	{
		ShowMainMenu(false);
		// Renaming needs a Backend connection, and that state is read only when the menu opens.
		nameChangeBtn.interactable = Backend.IsConnected;
		settingsMenu.SetActive(true);
		StartCoroutine(SetSettingsLabels());
	}

	public void CloseSettings()
	{
		settingsMenu.SetActive(false);
		ShowMainMenu(true);
	}

	public void StartFakeValidation()
	{
		Purchaser.FakeValidation();
	}

	public void ToggleSound()
	{
		PersistentState.Instance.SoundsEnabled = !PersistentState.Instance.SoundsEnabled;
		PersistentState.Instance.Persist();
		StartCoroutine(SetSettingsLabels());
	}

	public void ToggleMusic()
	{
		PersistentState.Instance.MusicEnabled = !PersistentState.Instance.MusicEnabled;
		PersistentState.Instance.Persist();
		startScene.gui_OnMusicSettingsChanged(null, null);
		StartCoroutine(SetSettingsLabels());
	}

	public void ToggleDetails()
	{
		// Takes the level after the first entry at or above the current one, wrapping to the
		// start: 0→1, 1→3, 3→4, 4→0. A level above 4 matches nothing (index -1) and also resets to
		// 0.
		int currentLevel = PersistentState.Instance.QualityLevel;
		int index = -1;
		for (int i = 0; i < qualityLevels.Length; i++) {
			if (qualityLevels[i] >= currentLevel) {
				index = i + 1;
				break;
			}
		}
		if (index < 0 || index >= qualityLevels.Length) {
			index = 0;
		}
		PersistentState.Instance.QualityLevel = qualityLevels[index];
		PersistentState.Instance.Persist();
		// The new level is applied to Unity's QualitySettings at once, before the scene is told
		// about the change.
		QualitySettings.SetQualityLevel(PersistentState.Instance.QualityLevel);
		startScene.gui_OnQualityLevelChanged(null, null);
		StartCoroutine(SetSettingsLabels());
	}

	public void ToggleNotifications()
	{
		PersistentState.Instance.PushNotificationsEnabled = !PersistentState.Instance.PushNotificationsEnabled;
		PersistentState.Instance.Persist();
		StartCoroutine(SetSettingsLabels());
	}

	public void ToggleControls()
	{
		// Cycles Direct → Joystick 1.5 → 2 → 2.5 → Direct. A stored sensitivity other than 1.5 or
		// 2 also goes back to Direct.
		if(PersistentState.Instance.PlayerControlType == PlayerTouchControlType.Joystick)
		{
			if(PersistentState.Instance.PlayerJoystickSensitivity == 1.5f)
			{
				PersistentState.Instance.PlayerJoystickSensitivity = 2f;
			}
			else if (PersistentState.Instance.PlayerJoystickSensitivity == 2f)
			{
				PersistentState.Instance.PlayerJoystickSensitivity = 2.5f;
			}
			else
			{
				PersistentState.Instance.PlayerControlType = PlayerTouchControlType.Direct;
			}
		}
		else
		{
			PersistentState.Instance.PlayerControlType = PlayerTouchControlType.Joystick;
			PersistentState.Instance.PlayerJoystickSensitivity = 1.5f;
		}
		PersistentState.Instance.Persist();
		StartCoroutine(SetSettingsLabels());
	}

	public void ChangeName()
	{
		// The settings menu stays hidden while the name dialog is open; NameChanged reopens it
		// when the dialog reports back.
		GameObject changeName = Instantiate(changeNamePrefab);
		changeName.GetComponent<ChangeName>().RegisterCallback(NameChanged, false);
		changeName.transform.SetParent(gameObject.transform, false);
		settingsMenu.SetActive(false);
	}

	/// <summary>
	/// Only the name label is redrawn, since nothing else can change through the dialog.
	/// </summary>
	public void NameChanged(bool hasChanged)
	{
		settingsMenu.SetActive(true);
		if(hasChanged)
		{
			string nameText = Localization.Instance.GetLocaText("settings/name");
			nameText = nameText.Replace("'%NAME%'", PersistentState.Instance.Name);
			nameChangeLabel.text = nameText;
		}
	}

	public void OpenPrivacyPolicy()
	{
		Application.OpenURL("https://legal.example/en_US/privacy/coldspace");
	}

	#endregion

	#region Help
	public void OpenHelp()
	{
		helpPanel.SetActive(true);
		mainMenu.SetActive(false);
		// Forces a layout pass so the sizeDelta read below matches the panel that was just
		// activated.
		Canvas.ForceUpdateCanvases();
		// Items shorter than 315 units scale down in proportion. For example, a height of 252
		// gives 252 / 315 = 0.8, applied to the first child of each of the first three items.
		if(itemScale[0].GetComponent<RectTransform>().sizeDelta.y < 315f)
		{
			float scaleFactor = itemScale[0].GetComponent<RectTransform>().sizeDelta.y / 315f;
			itemScale[0].transform.GetChild(0).transform.localScale = new Vector3(scaleFactor, scaleFactor, scaleFactor);
			itemScale[1].transform.GetChild(0).transform.localScale = new Vector3(scaleFactor, scaleFactor, scaleFactor);
			itemScale[2].transform.GetChild(0).transform.localScale = new Vector3(scaleFactor, scaleFactor, scaleFactor);
		}
	}

	public void CloseHelp()
	{
		helpPanel.SetActive(false);
		mainMenu.SetActive(true);
	}

	public void ShowHighscore()
	{
		Backend.GetLastHighscore(null);
		// The panel opens only if the list for the current type is already available; otherwise
		// the click does nothing.
		if ((currentHighscoreType == 0 && Backend.HasHighscoreLeague) ||
			(currentHighscoreType == 1 && Backend.HasHighscoreGlobal) ||
			(currentHighscoreType == 2 && Backend.HasLastHighscoreLeague))
		{
			mainMenu.SetActive(false);
			highscorePanel.SetActive(true);
			RefreshHighscore();
		}
	}

	/// <summary>
	/// Swaps the tab highlight sprites and enables the last/current button, which applies only to
	/// the league view.
	/// </summary>
	public void SwitchToLeague()
	{
		if(Backend.HasHighscoreLeague)
		{
			currentHighscoreType = 0;
			activeScoreHighlight[1].sprite = activeScoreSprites[1];
			activeScoreHighlight[0].sprite = activeScoreSprites[0];
			showResultsBtn.interactable = true;
			RefreshHighscore();
		}
	}

	public void SwitchToAllTime()
	{
		if(Backend.HasHighscoreGlobal)
		{
			currentHighscoreType = 1;
			activeScoreHighlight[0].sprite = activeScoreSprites[1];
			activeScoreHighlight[1].sprite = activeScoreSprites[0];
			showResultsBtn.interactable = false;
			RefreshHighscore();
		}
	}

	/// <summary>
	/// Switches between the current league (0) and the last league (2) and relabels the button with
	/// the other choice. In the all-time view (1) it does nothing.
	/// </summary>
	public void ToggleLast()
	{
		if(currentHighscoreType == 0 && Backend.HasLastHighscoreLeague)
		{
			currentHighscoreType = 2;
			showResultsBtn.GetComponentInChildren<TextMeshProUGUI>().text = Localization.Instance.GetLocaText("highscore/showCurrent");
			RefreshHighscore();
		}
		else if(currentHighscoreType == 2 && Backend.HasHighscoreLeague)
		{
			currentHighscoreType = 0;
			showResultsBtn.GetComponentInChildren<TextMeshProUGUI>().text = Localization.Instance.GetLocaText("highscore/showLast");
			RefreshHighscore();
		}
	}

	private void RefreshHighscore()
	{
		// The remaining-time header is shown only for the current league; the other views blank
		// it.
		if (currentHighscoreType == 0) {
			highscoreTimer.text = Backend.HighscoreLeagueRemainingTime.Days + " " + Localization.Instance.GetLocaText("general/timeout/days") + "  " +
				Backend.HighscoreLeagueRemainingTime.Hours + " " + Localization.Instance.GetLocaText("general/timeout/hours") + "  " +
				Backend.HighscoreLeagueRemainingTime.Minutes + " " + Localization.Instance.GetLocaText("general/timeout/minutes");
		}
		else {
			highscoreTimer.text = string.Empty;
		}

		// DestroyImmediate removes the old rows at once, so they don't sit beside the new ones in
		// the container this frame.
		for (int i = 0; i < createdPrefabs.Count; i++) {
			DestroyImmediate(createdPrefabs[i]);
		}
		createdPrefabs.Clear();

		List<HighscoreEntry> instantiationList = null;
		switch (currentHighscoreType)
		{
			case 0:
				instantiationList = Backend.HighscoreLeague;
				break;
			case 1:
				instantiationList = Backend.HighscoreGlobal;
				break;
			case 2:
				instantiationList = Backend.LastHighscoreLeague;
				break;
		}
		//y-value matches height of the prefab
		scoreContainer.GetComponent<RectTransform>().sizeDelta = new Vector2(scoreContainer.GetComponent<RectTransform>().sizeDelta.x, instantiationList.Count * 85);

		// The container height is 85 per entry, so 20 entries give 1700. The local player's entry
		// uses playerScorePrefab so it stands out.
		foreach (HighscoreEntry entry in instantiationList) {
			GameObject tmp;
			if (entry.PlayerId == PersistentState.Instance.PlayerId) {
				tmp = Instantiate(playerScorePrefab);
			}
			else {
				tmp = Instantiate(scorePrefab);
			}
			// Passing false keeps the row's prefab layout relative to the container instead of its
			// world position.
			tmp.transform.SetParent(scoreContainer.transform, false);
			tmp.GetComponent<FillHighscoreEntry>().Fill(entry.Rank, entry.Name, entry.Score, 0);
			createdPrefabs.Add(tmp);
		}
	}

	/// <summary>
	/// Rebuilds only while the panel is open; a closed panel reads fresh data on the next
	/// ShowHighscore.
	/// </summary>
	private void OnHighscoreLeagueReceived(bool success)
	{
		if (Backend.HasHighscoreLeague && highscorePanel.activeSelf) {
			RefreshHighscore();
		}
	}

	private void OnLastHighscoreLeagueReceived(bool success)
	{
		if (Backend.HasLastHighscoreLeague && highscorePanel.activeSelf) {
			RefreshHighscore();
		}
	}

	public void HideHighscore()
	{
		highscorePanel.SetActive(false);
		mainMenu.SetActive(true);
	}
	#endregion

	#region MonoBehaviour
	private void OnDestroy()
	{
		// Removing the handlers stops Backend's static events from calling into a destroyed menu.
		Backend.OnHighscoreLeagueReceived -= OnHighscoreLeagueReceived;
		Backend.OnLastHighscoreLeagueReceived -= OnLastHighscoreLeagueReceived;
	}

	private void Update()
	{
		//Check if internet connection is available
		if (Backend.IsConnected && !highscoreBtn.interactable) {
			highscoreBtn.interactable = true;
		}
		if (!Backend.IsConnected && highscoreBtn.interactable) {
			highscoreBtn.interactable = false;
		}
	}
	#endregion
}
