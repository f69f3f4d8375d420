using System.Collections;

/// <summary>
/// Logs in to Facebook when needed, then shows the friends ranking in place of the menu.
/// </summary>
public class FacebookButton : GuiButton
{
	protected override void Start()
	{
		base.Start();
		Click = () => StartCoroutine(Login());
	}

	IEnumerator Login()
	{
		// Blocks touches until the login finishes, so repeat taps cannot start a second one.
		TouchEnabled = false;
		if(Pomelo.Facebook.Instance.State != Pomelo.Facebook.ApiState.LoggedIn)
		{
			yield return StartCoroutine(Pomelo.Facebook.Instance.LoginCoroutine());
		}
		TouchEnabled = true;
		if(Pomelo.Facebook.Instance.State == Pomelo.Facebook.ApiState.LoggedIn)
		{
			Gui.Views.MenuPlatform.HideAnimated();
			Gui.Views.FriendsRanking.ShowAnimated();
		}
	}
}
