/*
 * Drives the fuel gauge from one endless coroutine started in Start, which first waits for the
 * game to be ready. While fuel matters, it samples the animation to the lander's fuel fraction,
 * shows the bar, and blinks when the fuel reaches zero. Once HideFuel holds, it animates the bar
 * back to full and hides it after a delay on the platform. ShowAnimated and HideAnimated also show
 * or hide the credit and combo counters.
 */
using System.Collections;
using UnityEngine;

public class FuelBarView : GuiView
{
	public Animation FuelAnimation;

	public float RefuelTime = .3f;
	public float TimeToDisappear;
	public bool ForceHide;

	/// <summary>
	/// Last value passed to SetFuel. It is the starting point of the refill tween.
	/// </summary>
	float lastFuel = 1f;

	protected override void Start ()
	{
		base.Start ();
		StartCoroutine (FuelBarCoroutine ());
	}

	IEnumerator FuelBarCoroutine()
	{
		// Wait for the game to be ready
		while(!Game.HasInstance() || !Game.Instance.Ready)
		{
			yield return null;
		}

		while(true)
		{
			float displayedFuel;
			while(!HideFuel)
			{
				displayedFuel = Game.Instance.CurrentLander.Fuel / Game.Instance.CurrentLander.MaxFuel;
				SetFuel(displayedFuel);
				// Show
				if(!Visible)
				{
					ShowAnimated();
					while(IsPlaying)
					{
						yield return null;
					}
				}

				if(Game.Instance.CurrentLander.Fuel == 0)
				{
					if(SaveGame.Instance.LanderPlatform == 2 && SaveGame.Instance.Loop == 0) {
						Gui.Views.TutorialFuelBar.DoTutorial();
					}

					// Blink until landed or refueled
					Play("NoFuelIntro");

					while(IsPlaying)
					{
						yield return null;
					}
					Play("NoFuelLoop");
					// Blinking lasts until the lander is on a platform, fuel is above zero, or
					// ForceHide is set.
					while(!Game.Instance.OnPlatform && Game.Instance.CurrentLander.Fuel == 0 && !ForceHide)
					{
						yield return null;
					}

					StopCurrentSequence();
				}

				if(!HideFuel)
				{
					yield return null;
				}
			}

			while(HideFuel)
			{
				// Refill the bar
				float startTime = Time.time;
				// The refill is skipped when the bar is already full or ForceHide is set. Example:
				// from 0.4, halfway through RefuelTime the eased value is 0.5, so the bar shows
				// 0.7.
				if(!ForceHide && lastFuel != 1)
				{
					float startFuel = lastFuel;
					while(Time.time - startTime < RefuelTime)
					{
						float p = (Time.time - startTime) / RefuelTime;
						p = Tween.CubicEaseInOut(p, 0, 1, 1);
						displayedFuel = Mathf.Lerp(startFuel, 1f, p);
						SetFuel(displayedFuel);
						yield return null;
					}
				}
				SetFuel(1);

				// Disappear after a few secs
				startTime = Time.time;
				// Waits up to TimeToDisappear while on the platform. Leaving the platform or
				// setting ForceHide ends the wait early.
				while(!ForceHide && Game.Instance.OnPlatform && Time.time - startTime < TimeToDisappear)
				{
					yield return null;
				}

				if(HideFuel)
				{
					// Hiding waits while the fuel tutorial is visible. The loop checks again on
					// every frame.
					if(Visible && !Hiding && !Gui.Views.TutorialFuelBar.Visible)
					{
						HideAnimated();
					}
					yield return null;
				}
			}

		}

	}

	bool HideFuel {
		get
		{
			// Reads Game.Instance, which the coroutine waits for before its first check. Platform
			// 1 also hides the bar.
			return ForceHide || ( Game.Instance.CurrentLander != null && Game.Instance.CurrentLander.InfiniteFuel) || SaveGame.Instance.LanderPlatform == 1;
		}
	}

	void SetFuel(float fuel)
	{
		lastFuel = fuel;
		// Clip time runs from 0 at full fuel to the clip length when empty. A fuel value of 0.25
		// samples three quarters of the way through.
		FuelAnimation.clip.SampleAnimation(FuelAnimation.gameObject,  (1 - fuel) * FuelAnimation.clip.length);
	}

	public override void ShowAnimated ()
	{
		base.ShowAnimated();
		if(SaveGame.Instance.SupplyBoxCount > 0 || SaveGame.Instance.LanderPlatform > (GameVars.SupplyBoxStartPlatform + 1))
		{
			Gui.Views.CreditCounter.ShowAnimated ();
			Gui.Views.ComboCounter.ShowAnimated ();
		}
	}

	public override void HideAnimated ()
	{
		base.HideAnimated ();
		Gui.Views.CreditCounter.HideAnimated ();
		Gui.Views.ComboCounter.HideAnimated ();
	}
}
