/*
 * Toggles Google Play sign-in from a single button and always hides the platform menu after a
 * click. ShowAnimated shows the Login or Logout child to match the current state.
 */
using System.Collections;
using UnityEngine;

public class GooglePlayButton : GuiButton
{
	public GameObject Login, Logout;

	protected override void Start ()
	{
		base.Start ();
		Click = OnClick;					
	}

	void OnClick()
	{
		
		if (GooglePlayManager.Instance.LoggedIn)
		{
			GooglePlayManager.Instance.Logout ();
		}
		else
		{
			StartCoroutine (GoogleLogin ());
		}

		// Hide menu always
		Gui.Instance.views.MenuPlatform.HideAnimated ();
	}

	IEnumerator GoogleLogin()
	{
		// Touch stays off until LoginAndLoad finishes, so taps during a login are ignored.
		TouchEnabled = false;
		yield return StartCoroutine( GooglePlayManager.Instance.LoginAndLoad() );
		TouchEnabled = true;
	}

	public override void ShowAnimated ()
	{
		base.ShowAnimated ();		
		Login.SetActive (!GooglePlayManager.Instance.LoggedIn);
		Logout.SetActive (GooglePlayManager.Instance.LoggedIn);
	}
}
