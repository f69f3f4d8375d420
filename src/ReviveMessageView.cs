using System.Collections;

/// <summary>
/// Offers a video that gives back the combo the player had when this showed.
/// </summary>
public class ReviveMessageView : GuiView
{
	public GuiButton ReviveButton, CloseButton;

	int combo;

	protected override void Start()
	{
		base.Start();
		CloseButton.Click = HideAnimated;
		ReviveButton.Click = () => StartCoroutine(Revive());
	}

	public void DoReviveMessage()
	{
		combo = SaveGame.Instance.Combo;
		ShowAnimated();
	}

	IEnumerator Revive()
	{
		IEnumerator video = SupersonicManager.Instance.ShowVideo();
		while(video.MoveNext())
		{
			yield return null;
		}
		if(SupersonicManager.Instance.GotReward)
		{
			Game.Instance.RecoverCombo(combo);
		}
		HideAnimated();
	}
}
