using TMPro;

/// <summary>
/// Shows one message at a time: a skip over, or the furthest platform reached.
/// </summary>
public class AchievementMessageView : GuiView
{
	public TextMeshPro SkipOverText, PlatformsText;

	public void ShowSkipOver()
	{
		ShowMessage(SkipOverText);
	}

	public void ShowPlatforms()
	{
		PlatformsText.text = PlatformsText.sceneText.Replace("{N}", SaveGame.Instance.MaxLanderPlatform.ToString());
		ShowMessage(PlatformsText);
	}

	void ShowMessage(TextMeshPro text)
	{
		SkipOverText.gameObject.SetActive(text == SkipOverText);
		PlatformsText.gameObject.SetActive(text == PlatformsText);
		ShowAnimated();
	}
}
