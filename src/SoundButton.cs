using UnityEngine;

/// <summary>
/// Toggles the sound setting and shows the on or off icon.
/// </summary>
public class SoundButton : GuiButton
{
	public GameObject On, Off;

	protected override void Start()
	{
		base.Start();
		Click = () => {
			SaveGame.Instance.SoundSetting = !SaveGame.Instance.SoundSetting;
			SaveGame.Instance.Save();
			Game.Instance.UpdateSoundSetting();
			ShowIcon();
		};
	}

	void ShowIcon()
	{
		On.SetActive(SaveGame.Instance.SoundSetting);
		Off.SetActive(!SaveGame.Instance.SoundSetting);
	}

	public override void ShowAnimated()
	{
		base.ShowAnimated();
		ShowIcon();
	}
}
