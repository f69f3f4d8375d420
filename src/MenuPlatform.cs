/*
 * Runs the platform menu: a menu button that opens a staggered list of option buttons, and an
 * Update loop that shows or hides the whole view. Start records the scene positions of AllButtons
 * as slots and binds each button's action. Open builds currentButtons from the save state and
 * platform, then OpenCoroutine places them into the slots by index; Close and HideAnimated remove
 * them. openCloseCoroutine holds the single running open or close sequence, and each entry point
 * stops it before starting another. Update also refreshes the arrival countdown whenever the
 * remaining whole second changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Achievements;
using GooglePlayGames;
using TMPro;
using UnityEngine;

public class MenuPlatform : GuiView
{
	public GuiButton[] AllButtons;
	public GuiButton MenuButton, CharacterButton, TicketButton, TicketToGoButton, OnRouteButton, SelfieButton, BackButton, GooglePlayButton, SoundButton, FacebookButton, BackToPlatformButton, AchievementsButton, ExpandButton, LeaderboardButton;
	public GameObject TicketParent, CreditCounter;

	public GameObject TicketStuffParent;

	public TextMeshPro CreditsToGoText, ToGoText, TimerText, CharactersText, SelfiesText, BackToText, AchievementText, BestScoreText;

	/// <summary>
	/// The running OpenCoroutine or CloseCoroutine, kept so the next sequence can stop it first.
	/// </summary>
	IEnumerator openCloseCoroutine;
	/// <summary>
	/// Buttons shown by the last Open, in slot order. Index i uses slot buttonOrder[i].
	/// </summary>
	List<GuiButton> currentButtons = new List<GuiButton>();

	List<GuiButton> expandButtons = new List<GuiButton>();

	/// <summary>
	/// Last countdown written to TimerText, used to skip rewriting the same second.
	/// </summary>
	TimeSpan lastTime;

	/// <summary>
	/// Local positions of AllButtons captured in Start. The number of slots limits how many buttons
	/// Open may list.
	/// </summary>
	List<Vector3> buttonOrder;

	/// <summary>
	/// Views allowed to be visible while this menu shows; OnlyVisibleViews checks against this
	/// list.
	/// </summary>
	List<GuiView> ConcurrentViews;

	public bool IsOpen { get; private set; }

	IEnumerator GoogleLogin() {
		TouchEnabled = false;
		yield return StartCoroutine (GooglePlayManager.Instance.LoginAndLoad ());
		TouchEnabled = true;
	}

	protected override void Start ()
	{
		// Positions are captured before the buttons are deactivated and moved, so the slots match
		// the scene layout.
		buttonOrder = new List<Vector3>();
		foreach(GuiButton button in AllButtons)
		{
			buttonOrder.Add(button.transform.localPosition);
		}

		if(TicketStuffParent != null)
		{
			TicketStuffParent.SetActive (false);
		}

		base.Start ();
		foreach(GuiButton button in AllButtons)
		{
			// Every button starts hidden with its collider off. OpenCoroutine turns them back on.
			button.gameObject.SetActive (false);
			button.GetComponent<Collider2D>().enabled = false;
		}
		MenuButton.Click = Open;
		BackButton.Click = Close;
		CharacterButton.Click = () => {
			Gui.Views.CharacterSelect.ShowAnimated();
			HideAnimated();
		};
		TicketButton.Click = OnTicketButton;
		TicketToGoButton.Click = OnTicketButton;
		OnRouteButton.Click = OnTicketButton;
		SelfieButton.Click = () => {
			Play("MenuOutro");
			Gui.Views.SelfieGallery.ShowAnimated();
		};

		BackToPlatformButton.Click = () => {
			// Returns to the furthest loop and platform reached and restarts the game there.
			SaveGame.Instance.Loop = SaveGame.Instance.MaxLoop;
			SaveGame.Instance.LanderPlatform = SaveGame.Instance.MaxLanderPlatform;
			Game.Instance.Replay(0f);
		};

		ExpandButton.Click = Expand;

		AchievementsButton.Click = () => {
			// Does nothing without GooglePlayManager. When logged out, it signs in instead of
			// opening the UI; the leaderboard button works the same way.
			if (!GooglePlayManager.HasInstance()) return;

			if(GooglePlayManager.Instance.LoggedIn)
			{
				AchievementManager.Instance.ShowAchievementUI(() => { });
			}
			else
			{
				StartCoroutine (GoogleLogin ());
			}
		};

		LeaderboardButton.Click = () => {
			if (!GooglePlayManager.HasInstance()) return;

			if(GooglePlayManager.Instance.LoggedIn)
			{
				PlayGamesPlatform.Instance.ShowLeaderboardUI ("YOUR_LEADERBOARD_ID");
			}
			else
			{
				StartCoroutine (GoogleLogin ());
			}
		};



		if (Gui.Views != null) {
			ConcurrentViews = new List<GuiView> {
				Gui.Views.FuelBar,
				Gui.Views.SelfieArea,
				Gui.Views.CreditCounter,
				Gui.Views.ComboCounter,
				Gui.Views.ArrivalMessage,
				Gui.Views.TutorialTicket,
				Gui.Views.TutorialTicketAppleTV,
				Gui.Views.ArriveHurryMessage,
				Gui.Views.SuppliesArrivalMessage,
				Gui.Views.ArrivalHUD,
				Gui.Views.AchievementMessage,
				Gui.Views.CharactersMenuMessage1,
				Gui.Views.CharactersMenuMessage2,
				this
			};
		}

		if(LocalizeUtil.IsJapanese)
		{
			// For Japanese, the two text lines swap places and both move up by 0.2.
			Vector3 temp = ToGoText.transform.localPosition;
			ToGoText.transform.localPosition = CreditsToGoText.transform.localPosition + new Vector3(0f, 0.2f, 0f);
			CreditsToGoText.transform.localPosition = temp + new Vector3(0f, 0.2f, 0f);
		}
	}

	void OnTicketButton()
	{
		// A ticket takes priority: with one available, the launch menu opens even while on route.
		// With neither, the menu stays as it is.
		if(SaveGame.Instance.TicketAvailable)
		{
			Gui.Views.LaunchMenu.ShowAnimated();
			HideAnimated();
		}
		else if(SaveGame.Instance.OnRoute)
		{
			Gui.Views.OnRouteMessage.ShowAnimated();
			HideAnimated();
		}
	}

	void Open()
	{
		currentButtons.Clear();

		// The order of adding is the on-screen order. The character button takes the first slot
		// and the sound button the last.
		currentButtons.Add(CharacterButton);

		if(SaveGame.Instance.TicketAvailable)
		{
			currentButtons.Add(TicketButton);
		}
		else if(SaveGame.Instance.OnRoute)
		{
			currentButtons.Add(OnRouteButton);
		}
		else if(SaveGame.Instance.NeedsCoinsForTicket)
		{
			currentButtons.Add(TicketToGoButton);
		}

		if(!Gui.TV) {
			currentButtons.Add(SelfieButton);
		}

		// Shown only when the current loop or platform differs from the best one reached.
		if(SaveGame.Instance.MaxLanderPlatform != SaveGame.Instance.LanderPlatform || SaveGame.Instance.Loop != SaveGame.Instance.MaxLoop)
		{
			currentButtons.Add(BackToPlatformButton);
		}

		currentButtons.Add(AchievementsButton);
		currentButtons.Add(LeaderboardButton);

		if(!Gui.TV) {
			currentButtons.Add(FacebookButton);
		}

		if(GooglePlayManager.HasInstance())
		{
			currentButtons.Add(GooglePlayButton);
		}
		currentButtons.Add(SoundButton);

		GuiButton focus = CharacterButton;

		Play("MenuIntro");

		CharactersText.text = CharactersText.sceneText.Replace("{N}", Characters.OwnedCount.ToString()).Replace("{T}", Characters.Total.ToString() );
		if(!Gui.TV) {
			SelfiesText.text = SelfiesText.sceneText.Replace("{N}", Selfies.TakenCount.ToString()).Replace("{T}", Selfies.Total.ToString() );
		}
		BackToText.text = BackToText.sceneText.Replace("{N}", SaveGame.Instance.MaxLanderPlatform.ToString() );

		if(AchievementManager.HasInstance())
		{
			AchievementText.text = AchievementText.sceneText.Replace("{N}", AchievementManager.Instance.AchievedCount.ToString()).Replace("{T}", AchievementManager.Instance.Total.ToString() );
		}

		BestScoreText.text = BestScoreText.sceneText.Replace("{R}", SaveGame.Instance.BestCombo.ToString() );

		// Coins still needed: a cost of 100 with 30 coins shows 70.
		CreditsToGoText.text = CreditsToGoText.sceneText.Replace("{C}", (GameVars.StandardLaunchCost - SaveGame.Instance.Coins).ToString() );

		if(openCloseCoroutine != null)
		{
			StopCoroutine(openCloseCoroutine);
		}
		StartCoroutine(openCloseCoroutine = OpenCoroutine(focus));
	}

	IEnumerator OpenCoroutine(GuiButton focus)
	{
		IsOpen = true;
		WaitForSeconds wait = new WaitForSeconds(0.04f);
		for(int i = 0; i < currentButtons.Count; i++)
		{
			currentButtons[i].transform.localPosition = buttonOrder[i];
			currentButtons[i].Collider2D.enabled = true;
			currentButtons[i].gameObject.SetActive(true);
			// Buttons that are already visible are only moved, without the 0.04 s wait.
			if(!currentButtons[i].Visible)
			{
				currentButtons[i].ShowAnimated();
				yield return wait;
			}
			if(currentButtons[i] == focus)
			{
				// Focus moves only when the loop reaches the focus button, after the earlier
				// buttons have appeared.
				Gui.Instance.UpdateFocus(focus);
			}
		}
	}

	void Close()
	{
		if(openCloseCoroutine != null)
		{
			StopCoroutine(openCloseCoroutine);
		}
		StartCoroutine(openCloseCoroutine = CloseCoroutine());
		Gui.Instance.UpdateFocus(null);
	}

	IEnumerator CloseCoroutine()
	{
		IsOpen = false;
		WaitForSeconds wait = new WaitForSeconds(0.02f);
		// Buttons leave in reverse order, last slot first, 0.02 s apart. The outro plays only
		// after all of them are gone.
		for(int i = currentButtons.Count - 1; i >= 0 ; i--)
		{
			currentButtons[i].Collider2D.enabled = false;
			currentButtons[i].HideAnimated();
			yield return wait;
		}
		currentButtons.Clear();

		Play("MenuOutro");
	}

	public override void Show ()
	{
		base.Show ();
	}

	// Update is called once per frame
	protected override void Update ()
	{
		base.Update ();

		if(!Game.HasInstance() || !Game.Instance.Ready)
		{
			return;
		}

		// Shows only on a platform, with the arrival button inactive, from SupplyBoxStartPlatform or
		// once supply boxes exist.
		bool ok = Game.Instance.OnPlatform && OnlyVisibleViews(ConcurrentViews) && !Gui.Views.ArrivalHUD.Button.gameObject.activeInHierarchy && (SaveGame.Instance.LanderPlatform >= GameVars.SupplyBoxStartPlatform || SaveGame.Instance.SupplyBoxCount > 0);

		if(ok && !Visible)
		{
			// Focus is cleared when the view appears, so no button is focused until the menu
			// opens. The else branch does not hide again while a hide is already in progress.
			ShowAnimated();
			Gui.Instance.UpdateFocus(null);
		}
		else if(!ok && Visible && !Hiding)
		{
			HideAnimated();
		}

		if(TimerText != null && TimerText.gameObject.activeInHierarchy)
		{
			TimeSpan timeLeft = SaveGame.Instance.LaunchArrivalTime - DateTime.Now;
			// Truncates to whole seconds: 90.7 s left becomes 00:01:30. Once the arrival time has
			// passed, the timer shows zero.
			timeLeft = new TimeSpan(Mathf.FloorToInt((float)timeLeft.TotalSeconds) * TimeSpan.TicksPerSecond);
			if(timeLeft < TimeSpan.Zero)
			{
				timeLeft = TimeSpan.Zero;
			}
			if(timeLeft != lastTime)
			{
				TimerText.text = TimerText.sceneText.Replace("{T}", timeLeft.ToString());
				lastTime = timeLeft;
			}
		}

	}

	bool OnlyVisibleViews(List<GuiView> views)
	{
		// Any visible view outside the allowed list blocks the menu.
		for(int i = 0; i < Gui.Views.All.Length; i++)
		{
			GuiView view = Gui.Views.All[i];
			if(view.Visible && !views.Contains(view))
			{
				return false;
			}
		}
		return true;
	}

	public override bool OnMenuButton()
	{
        // On TV, the menu button opens the menu. Otherwise, the back button closes it while
        // active. HandlesMenuButton returns true regardless.
        if(Gui.TV && MenuButton.gameObject.activeInHierarchy)
        {
			MenuButton.Click();
			return true;
		}
		if(BackButton.gameObject.activeInHierarchy)
		{
			BackButton.Click();
			return true;
		}
		return false;
	}

	public override bool HandlesMenuButton()
	{
		return true;
	}

	public override void HideAnimated ()
	{
		if(openCloseCoroutine != null)
		{
			StopCoroutine(openCloseCoroutine);
		}
		// Unlike Close, buttons hide at once, with no stagger and no outro.
		openCloseCoroutine = null;
		IsOpen = false;
		for(int i = 0; i < currentButtons.Count; i++)
		{
			currentButtons[i].HideAnimated();
			currentButtons[i].Collider2D.enabled = false;
		}
		currentButtons.Clear();
		base.HideAnimated ();

		Gui.Instance.UpdateTVAllowExit();
	}

	public override void ShowAnimated ()
	{
		base.ShowAnimated ();
		Gui.Instance.UpdateTVAllowExit();
	}

	void Expand()
	{
		if(expandButtons.Count == 0) {
			return;
		}
		GuiButton focus = expandButtons[0];
		// Drops the last listed button and appends the expand buttons. OpenCoroutine then runs
		// again so they fill the following slots, and the first expand button gets focus.
		currentButtons.RemoveAt(currentButtons.Count - 1);
		currentButtons.AddRange(expandButtons);
		ExpandButton.Collider2D.enabled = false;
		ExpandButton.HideAnimated();
		expandButtons.Clear();
		if(openCloseCoroutine != null)
		{
			StopCoroutine(openCloseCoroutine);
		}
		StartCoroutine(openCloseCoroutine = OpenCoroutine(focus));
	}
}
