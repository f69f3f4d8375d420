using TMPro;
using UnityEngine;

/// <summary>
/// Announces a character the player got, marked when it was already owned.
/// </summary>
public class CharacterGetView : GuiView
{
	public TextMeshPro NameText;
	public GameObject Owned;

	public void ShowAnimated(string name, bool owned)
	{
		NameText.text = NameText.sceneText.Replace("{N}", name);
		Owned.SetActive(owned);
		ShowAnimated();
	}
}
