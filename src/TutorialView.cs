using System.Collections;
using UnityEngine;

/// <summary>
/// A hint that shows, then hides after Duration seconds.
/// </summary>
public class TutorialView : GuiView
{
	public float Duration = 3f;

	public void DoTutorial()
	{
		ShowAnimated();
		StartCoroutine(HideLater());
	}

	IEnumerator HideLater()
	{
		yield return new WaitForSeconds(Duration);
		HideAnimated();
	}
}
