using System.Collections;
using TMPro;
using UnityEngine;

public class IntroView : GuiView
{
	public TextMeshPro Title, Tap;
	public float WaitForTap = 4;

	protected override void Start ()
	{
		base.Start ();
		if(Gui.TV) {
			Tap.text = I2.Loc.ScriptLocalization.Click;
		} else {
			Tap.text = I2.Loc.ScriptLocalization.Tap.Replace("<sprite=0>", string.Empty);
		}
	}
	public override void ShowAnimated ()
	{
		Title.text = I2.Loc.ScriptLocalization.Mars;
		// Repeats the title once per loop. Loop 2 gives three copies joined by colons.
		for(int i = 0; i < SaveGame.Instance.Loop; i++)
		{
			Title.text += ":" + I2.Loc.ScriptLocalization.Mars;
		}
		base.ShowAnimated ();
		StartCoroutine (TapAndHide ());
	}
		
	IEnumerator TapAndHide()
	{
		float startTime = Time.time;
		// Skip first frame, since Game checks if intro is being played in its Update(), and if we PlayNext it will be another state and not skippable
		yield return null;
		// Leaving the platform, or the view being hidden elsewhere, ends the wait and hides the
		// intro.
		while(Game.Instance.OnPlatform && Visible && !Hiding)
		{
			// The prompt blinks only after WaitForTap seconds. It is not restarted while the Tap
			// sequence is still playing.
			if(Time.time - startTime > WaitForTap && SaveGame.Instance.Loop == 0 && !IsPlayingSequence("Tap"))
			{
				// Blink tap prompt (only on first loop)
				Play("Tap");
			}
			yield return null;
		}

		HideAnimated();
	}
}
