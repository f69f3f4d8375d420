using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Holds the views, the focused button and the TV flags, and passes the back key to the views.
/// </summary>
public class Gui : SingletonMonoBehaviour<Gui>
{
	public GuiViews views = new GuiViews();

	public static GuiViews Views { get { return HasInstance() ? Instance.views : null; } }

	public static bool AndroidTV;
	public static bool AppleTV { get { return Application.platform == RuntimePlatform.tvOS; } }
	public static bool TV { get { return AndroidTV || AppleTV; } }

	public GuiButton Focus { get; private set; }

	/// <summary>
	/// True when no visible view but the platform menu takes the menu button, so it may leave the app.
	/// </summary>
	public bool TVAllowExit { get; private set; }

	/// <summary>
	/// Runs the action now when a Gui exists, else once one does, on a coroutine of the owner.
	/// </summary>
	public static void RunOnInstance(MonoBehaviour owner, Action action)
	{
		if(HasInstance())
		{
			action();
		}
		else
		{
			owner.StartCoroutine(WaitForInstance(action));
		}
	}

	static IEnumerator WaitForInstance(Action action)
	{
		while(!HasInstance())
		{
			yield return null;
		}
		action();
	}

	public void UpdateFocus(GuiButton button)
	{
		Focus = button;
	}

	public void UpdateTVAllowExit()
	{
		TVAllowExit = true;
		foreach(GuiView view in views.All)
		{
			if(view != views.MenuPlatform && view.Visible && view.HandlesMenuButton())
			{
				TVAllowExit = false;
			}
		}
	}

	void Update()
	{
		if(!Input.GetKeyDown(KeyCode.Escape))
		{
			return;
		}
		// A dialog above the platform menu takes the back key first.
		foreach(GuiView view in views.All)
		{
			if(view != views.MenuPlatform && view.Visible && view.HandlesMenuButton() && view.OnMenuButton())
			{
				return;
			}
		}
		GuiView menu = views.MenuPlatform;
		if(menu != null && menu.Visible && menu.HandlesMenuButton())
		{
			menu.OnMenuButton();
		}
	}
}
