/*
 * Offers a paid launch whose arrival delay depends on how many launches the player has made.
 * ShowAnimated fills in the coins, cost and delay, and binds the launch button to Launch with the
 * delay computed at that moment. Launch charges the coins, records the schedule in SaveGame and
 * saves.
 */
using System;
using TMPro;
using UnityEngine;

public class LaunchMenu : GuiView
{
	public GuiButton StandardLaunch, Close;

	public TextMeshPro StandardCost, StandardTime, CurrentCoins;

	public override void ShowAnimated()
	{
		base.ShowAnimated();

		CurrentCoins.text = CurrentCoins.sceneText.Replace("{C}", SaveGame.Instance.Coins.ToString() );

		StandardCost.text = StandardCost.sceneText.Replace("{C}", GameVars.StandardLaunchCost.ToString() );

		// The index is clamped to the last entry. With three entries and Launches at 5, index 2 is
		// used.
		TimeSpan launchTime = GameVars.LaunchTime[Mathf.Min(SaveGame.Instance.Launches, GameVars.LaunchTime.Length - 1)];
		if(SaveGame.Instance.InstantArrival)
		{
			launchTime = TimeSpan.Zero;
		}
		StandardTime.text = TimeToText(launchTime);

		StandardLaunch.Click = () => Launch(launchTime, GameVars.StandardLaunchCost);

		Close.Click = HideAnimated;

		Gui.Instance.UpdateFocus(StandardLaunch);
	}

	string TimeToText(TimeSpan time)
	{
		if(time == TimeSpan.Zero)
		{
			return I2.Loc.ScriptLocalization.NOW;
		}
		// Values are truncated: 59 min 30 s shows as 59 minutes, and 2 h 45 min shows as 2 hours.
		if(time < TimeSpan.FromHours(1))
		{
			return I2.Loc.ScriptLocalization.MinutesArrivalTime.Replace("{Time}", ((int)time.TotalMinutes).ToString() );
		}
		return I2.Loc.ScriptLocalization.HoursArrivalTime.Replace("{Time}", ((int)time.TotalHours).ToString() );
	}

	void Launch(TimeSpan time, int cost)
	{
		// With too few coins, nothing changes and the menu stays open.
		if(cost > SaveGame.Instance.Coins)
		{
			return;
		}

		Analytics.LogLaunch(time == TimeSpan.Zero ? "insta" : "standard");
		SaveGame.Instance.Coins -= cost;
		Gui.Views.CreditCounter.Count(0);

		SaveGame.Instance.LaunchTime = DateTime.Now;

		SaveGame.Instance.LaunchArrivalTime = DateTime.Now + time;
		SaveGame.Instance.WaitingArrival = true;

		// Incrementing Launches makes the next ShowAnimated use a later LaunchTime entry.
		SaveGame.Instance.Launches++;
		SaveGame.Instance.Save(false);

		HideAnimated();
		// An instant arrival skips the on-route message and the notification rescheduling.
		if(time > TimeSpan.Zero)
		{
			Gui.Views.OnRouteMessage.ShowAnimated();
			LocalNotifications.Instance.ReScheduleAll();
		}

	}

	public override bool OnMenuButton()
	{
		if(Visible && !Hiding)
		{
			HideAnimated();
			return true;
		}
		return false;
	}
	public override bool HandlesMenuButton()
	{
		return Visible && !Hiding;
	}
}
