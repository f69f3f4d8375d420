using TMPro;

/// <summary>
/// Shows the coins, and plays Count when some were won.
/// </summary>
public class CreditCounterView : GuiView
{
	public TextMeshPro Text;

	public void Count(int coins)
	{
		Text.text = SaveGame.Instance.Coins.ToString();
		if(coins > 0)
		{
			Play("Count");
		}
	}

	public override void ShowAnimated()
	{
		base.ShowAnimated();
		Text.text = SaveGame.Instance.Coins.ToString();
	}
}
