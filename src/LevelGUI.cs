/*
 * Drives the in-level HUD and its modal panels, mirroring the player's health, shield and
 * consumable each frame and filling a rank bar between the high-score neighbours given to
 * SetScores. In drone selection the first drone is free and each further one costs
 * ShopPrices.DronePrice, charged only in DroneSelectionFinished. The continue dialog runs a
 * real-time countdown that pauses while a purchase is tried. A failed purchase opens the credit
 * popup and stores a callback, which runs when the popup is cancelled or premium is bought.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Xml.Serialization;
using System.Linq;
using TMPro;

public class LevelGUI: MonoBehaviour
{
	public TextMeshProUGUI scoreText, rankText, consAmount;
	public Image rankFill, healthBar, shieldBar;
	public Image consumableIcon;
	public GameObject quitButton;
	public GameObject[] gunSelections;
	public Sprite[] consumableSprites;

	public GameObject droneSelectionPanel;
	
	/// <summary>
	/// Index into gunSelections of the menu currently placed: 0 bottom, 1 left, 2 right, 3 top.
	/// </summary>
	private int currentGunMenu = 0;
	
	public TextMeshProUGUI[] droneDescs;
	public Sprite[] droneStateSprites;
	public Image[] droneImgs;
	public TextMeshProUGUI creditDisplay;
	public GameObject[] premIcons;
	
	/// <summary>
	/// Number of drones chosen so far; it is kept across reopens of the panel.
	/// </summary>
	private int countSelectedDrones=0;

	//notenoughcredits popup
	public GameObject reallyQuit, notEnoughCredits, shopPrefab;
	private delegate void NotEnoughCreditsClosed();
	
	public ArcadeGameMode arcade;

	public GameObject continuePanel;
	public TextMeshProUGUI continuePrice, countDown, contNumberText, contBtnText;
	public GameObject continuePricePanel;
	
	private Coroutine countDownRoutine;
	/// <summary>
	/// While true, the countdown holds its number instead of counting down.
	/// </summary>
	private bool countdownPaused=false;
	
	/// <summary>
	/// Set just before the credit popup opens; it reopens the drone panel or resumes the continue
	/// dialog.
	/// </summary>
	private NotEnoughCreditsClosed saveCallback;
	
	//gameover ranking panel:
	public GameObject gameOverPanel;
	
	//namechange
	public GameObject nameChangePrefab;
	
	private HighscoreEntry lowerRank, higherRank, initialPlayerRank;
	private HighscoreEntry initialTotalRank;
	private int totalScore = 0;
	
	private bool[] activeDrones;
	
	void Start() 
	{
		// Registered here and removed in OnDestroy, so Purchaser stops calling this panel once it
		// is gone.
		Purchaser.RegisterCallback(PremiumBought);
	}

	
	
	// Update is called once per frame
	void Update() 
	{
		healthBar.fillAmount=Player.Instance.structurePoints/Player.Instance.maxStructurePoints;
		shieldBar.fillAmount=Player.Instance.shieldPoints/Player.Instance.maxShieldPoints;
		// consumableID indexes consumableSprites directly, so the array needs an entry for every
		// ID.
		consumableIcon.sprite = consumableSprites[Player.Instance.consumableID];
		if(Player.Instance.consumableAmount==0)
			consAmount.text=string.Empty;
		else
			consAmount.text=Player.Instance.consumableAmount.ToString();

		// The bar shows progress from the lower entry, or zero, up to the higher one; with 1000,
		// 2000 and a total of 1500 it fills to 0.5. Without a higher entry it stays empty.
		int rankScore = (this.lowerRank==null ? 0 : this.lowerRank.Score);
		
		float fill=0;
		if (higherRank != null) {
			fill=((float) (this.totalScore-rankScore)) / ((float) (higherRank.Score - rankScore));
		}
		this.rankFill.fillAmount = fill;		
	}
	

	internal void SetScores(int displayScore, int totalScore, int rank, HighscoreEntry lowerRank, HighscoreEntry higherRank)
	{
		// N0 groups thousands with no decimals, so 12345 shows as 12,345 under an English culture.
		scoreText.text = displayScore.ToString("N0");

		string scoreLocaText = Localization.Instance.GetLocaText("gameover/score");
		scoreLocaText = scoreLocaText.Replace("%SCORE%", displayScore.ToString("N0"));

		if(rank == 0)
		{
			// Never ranked yet, so can't say for sure what the actual position is.
			this.rankText.text = Localization.Instance.GetLocaText("general/rank") + " -";
		}
		else
		{
			this.rankText.text = Localization.Instance.GetLocaText("general/rank") + " " + rank;
		}

		this.lowerRank = lowerRank;
		this.higherRank = higherRank;
		
		this.totalScore = totalScore;
	}
	
	internal void SetInitialRank(HighscoreEntry initialLeagueRank, HighscoreEntry initialAlltimeRank) 
	{
		this.initialTotalRank=initialAlltimeRank;
		this.initialPlayerRank=initialLeagueRank;
	}
	
	

	
	// ---------------------------------------------
	// ---------------------------------------------
	//
	// Gun & Drone selectors
	// 
	// ---------------------------------------------
	// ---------------------------------------------
	
	public void OpenGunSelection() 
	{
		Vector2 pos= (Vector2) Camera.main.WorldToViewportPoint(Player.Instance.transform.position+Player.Instance.GunMenuOffset);
		// Near the left edge menu 1 is used, with x held at least 0.1 and y kept within 0.2–0.7;
		// for example, (0.05, 0.9) becomes (0.1, 0.7).
		if(pos.x<0.2f)
		{
			pos.x=Mathf.Max(pos.x, 0.1f);
			pos.y=Mathf.Clamp(pos.y, 0.2f,0.7f);
			
			// The menu shown before is hidden before the index changes, so only one menu is ever
			// active.
			gunSelections[currentGunMenu].SetActive(false);
			currentGunMenu=1;
		}
		else if(pos.x>0.8f)
		{
			pos.x=Mathf.Min(pos.x, 0.9f);
			pos.y=Mathf.Clamp(pos.y, 0.2f,0.7f);
			
			gunSelections[currentGunMenu].SetActive(false);
			currentGunMenu=2;
		}
		else if(pos.y>0.7f)
		{
			// Near the top menu 3 is used, with y capped at 0.85.
			pos.y=Mathf.Min(pos.y, 0.85f);
						
			gunSelections[currentGunMenu].SetActive(false);
			currentGunMenu=3;
		}
		else
		{
			// Otherwise menu 0 is used, with y kept at least 0.1.
			pos.y=Mathf.Max(pos.y, 0.1f);
			
			gunSelections[currentGunMenu].SetActive(false);
			currentGunMenu=0;
		}
		
		// Setting both anchors to one point pins the menu at that viewport position.
		gunSelections[currentGunMenu].GetComponent<RectTransform>().anchorMax=pos;
		gunSelections[currentGunMenu].GetComponent<RectTransform>().anchorMin=pos;
	
	
		gunSelections[currentGunMenu].SetActive(true);
		quitButton.SetActive(true);
			
	}

	public void CloseGunSelection()
	{
		gunSelections[currentGunMenu].SetActive(false);
		quitButton.SetActive(false);
	}
	
	
	
	
	
	public void OpenDroneSelection()
	{
		// The per-drone flags are made on the first open and kept on a reopen, like
		// countSelectedDrones and the drone sprites.
		if (activeDrones==null) activeDrones=new bool[3];
		droneSelectionPanel.SetActive(true);
		RefreshDronePanel();
	}
	
	public void CloseDroneSelection ()
	{
		droneSelectionPanel.SetActive(false);
	}
	
	
	private void RefreshDronePanel()
	{
		// A drone counts as unselected while its image holds droneStateSprites[i]; a selected
		// drone shows droneStateSprites[i + 3].
		for(int i=0; i<3; i++)
		{
			if (countSelectedDrones==0) // only the first one is free
			{
				premIcons[i].SetActive(false); // disable price icon
				this.droneDescs[i].text=Localization.Instance.GetLocaText("boosts/desc"+(i+1))+"\n"+Localization.Instance.GetLocaText("boosts/free");
			}
			else if (this.droneImgs[i].sprite != this.droneStateSprites[i]) // check if drone is selected
			{
				premIcons[i].SetActive(false); // disable price icon
				this.droneDescs[i].text=Localization.Instance.GetLocaText("boosts/desc"+(i+1));
			}
			else{
				// Once one drone is taken, every unselected drone shows its price.
				premIcons[i].SetActive(true); // enable price icon
				this.droneDescs[i].text=Localization.Instance.GetLocaText("boosts/desc"+(i+1))+"\n     "+ShopPrices.DronePrice;
			}
		}
		
		if (countSelectedDrones==0) // determine premium price display
		{
			creditDisplay.text=PersistentState.Instance.Premium+"\n<size=16>"+Localization.Instance.GetLocaText("general/premium")+"</size>";
		}
		else {
			// Shows premium left after paying for drones beyond the first, without deducting yet;
			// with 100 premium, three drones and a price of 20, it shows 100 − 2 × 20 = 60.
			creditDisplay.text=(PersistentState.Instance.Premium-(countSelectedDrones-1)*ShopPrices.DronePrice)+"\n<size=16>"+Localization.Instance.GetLocaText("general/premium")+"</size>";
		}
	}
	
	
	
	public void SelectDrone(int which)
	{
		// The current sprite decides whether this click adds or removes the drone.
		if (this.droneImgs[which].sprite == this.droneStateSprites[which])
		{
			
			// Adding would make countSelectedDrones paid drones, so premium must cover that many;
			// with one drone taken and a price of 20, at least 20 is needed.
			if(countSelectedDrones>0 && PersistentState.Instance.Premium<countSelectedDrones*ShopPrices.DronePrice) // not enough credits?
			{
				// The panel reopens once the credit popup closes.
				this.saveCallback=OpenDroneSelection;
				notEnoughCredits.SetActive(true);
				CloseDroneSelection();
			}
			else
			{
				countSelectedDrones++;
				this.droneImgs[which].sprite=this.droneStateSprites[which+3];
				Player.Instance.SpawnDrone(which);
				activeDrones[which]=true;
			}
		}
		else
		{
			// Removing refunds nothing, because no premium has been taken yet.
			countSelectedDrones--;
			this.droneImgs[which].sprite=this.droneStateSprites[which];
			Player.Instance.DestroyDrone(which);
			activeDrones[which]=false;
		}
		RefreshDronePanel();
	}	
	
	
	public void DroneSelectionFinished()
	{
		// Only drones beyond the first cost premium, deducted and persisted once here; with three
		// drones and a price of 20, 40 is taken.
		if(countSelectedDrones>1)
		{

			PersistentState.Instance.Premium-=(countSelectedDrones-1)*ShopPrices.DronePrice;
			PersistentState.Instance.Persist();
			Purchaser.RefreshCredits(-(countSelectedDrones-1)*ShopPrices.DronePrice);

			Dictionary<string, object> eventArgs = new Dictionary<string, object>();
			eventArgs.Add("type", "drone");
			AnalyticsEvent.Custom("item_bought", eventArgs);

			if(countSelectedDrones>2)
			{
				// the 3rd drone is reported as a second purchase
				Dictionary<string, object> eventArgs2 = new Dictionary<string, object>();
				eventArgs2.Add("type", "drone");
				AnalyticsEvent.Custom("item_bought", eventArgs2);
			}
		}

		Dictionary<string, object> eventArgs3 = new Dictionary<string, object>();
		// activeDrones is created by OpenDroneSelection, so the panel must have been opened before
		// this runs.
		eventArgs3.Add("phoenix", activeDrones[0]);
		eventArgs3.Add("lightning", activeDrones[1]);
		eventArgs3.Add("rocket", activeDrones[2]);
		AnalyticsEvent.Custom("drones_selected", eventArgs3);

		arcade.droneSelectionWindow_OnStart();

	}
	




	//sektion ShopButton
	
	public void OpenShop() 
	{
		Instantiate(shopPrefab);
	}
	
	public void PremiumBought(int amount)
	{
		// A purchase made while the credit popup is open closes it as a cancel would, so the
		// stored callback runs.
		if (notEnoughCredits.activeSelf == true) { 
			CancelGetPremium();
		}
	}
	
	
	public void CancelGetPremium() 
	{
		notEnoughCredits.SetActive(false);
		// saveCallback is set by SelectDrone or BuyContinue before the popup is shown.
		this.saveCallback();
	}
	
	
	//sektion ReallyQuit - back btn
	public void OpenReallyQuit() 
	{
		reallyQuit.SetActive(true);
	}
	
	public void CloseReallyQuit() 
	{
		reallyQuit.SetActive(false);
	}
	
	
	
	
	//sektion: ContinueButton gamepanel
	
	public void OpenContinue() 
	{
		// The pause flag is cleared first, so a pause left over from an earlier dialog cannot
		// freeze the new count.
		this.countdownPaused=false;
		this.countDownRoutine=StartCoroutine(startCountdown()); //start countdown for the continue dialog
		RefreshContinue();
		continuePanel.SetActive(true);
	}
	
	private void RefreshContinue() 
	{
		continuePrice.text=ShopPrices.ContinuePrice.ToString();
		string contText=Localization.Instance.GetLocaText("continue/continues");
		contText=contText.Replace("%CONTINUES%",PersistentState.Instance.Continues.ToString());
		contNumberText.text=contText;
		

		// Stored continues are used for free; without any, the price panel and buy label appear.
		if(PersistentState.Instance.Continues>0)
		{
			continuePricePanel.SetActive(false);
			contBtnText.text=Localization.Instance.GetLocaText("continue/use");
		}
		else{
			contBtnText.text=Localization.Instance.GetLocaText("general/buy");
			continuePricePanel.SetActive(true);
		}
	}
	
	public void CloseContinue() 
	{
		// Running out of time or declining stops the countdown and destroys the player.
		StopCoroutine(this.countDownRoutine); //stop countdown
		continuePanel.SetActive(false);
		Player.Instance.Destroy();
	}
	
	IEnumerator startCountdown() 
	{
		// Shows 9 down to 0, each for one real-time second, so the dialog closes itself after
		// about ten seconds; WaitForSecondsRealtime keeps counting even when timeScale is 0.
		for(var i=9; i>=0; i--)
		{
			countDown.text=i.ToString();
			// While paused, the number holds and is checked again every 0.1 s.
			while(countdownPaused) 
			{
				yield return new WaitForSecondsRealtime(0.1f);
			}
			
			yield return new WaitForSecondsRealtime(1.0f); //first wait, then decrease number to wait time 1s
		}
		CloseContinue();
		
		yield break;
	}
	
	public void BuyContinue() 
	{
		// Pausing first keeps the countdown from closing the dialog mid-purchase. The success
		// paths stop it, and the failure path leaves it paused until CancelBuyContinue.
		this.countdownPaused=true;
		// A stored continue is spent before any premium.
		if(PersistentState.Instance.Continues>0)
		{
			PersistentState.Instance.Continues--;
			PersistentState.Instance.Persist();
			arcade.onContinueUsed();
			StopCoroutine(this.countDownRoutine); //stop countdown
			continuePanel.SetActive(false);
		}
		else if(PersistentState.Instance.Premium>=ShopPrices.ContinuePrice)
		{
			PersistentState.Instance.Premium-=ShopPrices.ContinuePrice;
			PersistentState.Instance.Persist();
			Purchaser.RefreshCredits(-ShopPrices.ContinuePrice);

			Dictionary<string, object> eventArgs = new Dictionary<string, object>();
			eventArgs.Add("type", "continue");
			AnalyticsEvent.Custom("item_bought", eventArgs);

			arcade.onContinueUsed();
			StopCoroutine(this.countDownRoutine); //stop countdown
			continuePanel.SetActive(false);
		}
		else
		{
			this.saveCallback=CancelBuyContinue;
			notEnoughCredits.SetActive(true);
		}
		
		
	}
	
	public void CancelBuyContinue() 
	{
		// Resumes the countdown and redraws the dialog, in case continues or premium changed while
		// the popup was open.
		this.countdownPaused=false;
		RefreshContinue();
	}
	
	
	
	
	//sektion nameChange before GameOver Screen
	public void ChangeName () 
	{
		// Instantiate the prefab:
		GameObject nameChanger = Instantiate(nameChangePrefab) as GameObject;
		// Register a callback for when the name is entered:
		nameChanger.GetComponent<ChangeName>().RegisterCallback(NameChanged, true);
		
		// With worldPositionStays false, the prefab keeps its local layout under this object.
		nameChanger.transform.SetParent(this.gameObject.transform, false);
	}
	
	/// <summary>
	/// The game-over screen opens whether or not the name actually changed.
	/// </summary>
	public void NameChanged(bool hasChanged)
	{
		// Only present the GameOver screen after the name has changed:
		OpenGameover();
	}
	
	
	//sektion GameOver Screen
	
	public void OpenGameover () 
	{
		gameOverPanel.SetActive(true);
		// Uses the ranks captured by SetInitialRank and the latest total score from SetScores.
		gameOverPanel.GetComponent<GameOverPanel>().Init(this.totalScore, this.initialTotalRank, this.initialPlayerRank);
	}

	void OnDestroy() 
	{
		Purchaser.UnRegisterCallback(PremiumBought);
	}
}
