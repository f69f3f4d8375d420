using System;
using UnityEngine;

/// <summary>
/// A view that calls Click when tapped while touch is enabled.
/// </summary>
public class GuiButton : GuiView
{
	public Action Click;
	public Collider2D Collider2D;

	protected virtual void Awake()
	{
		if(Collider2D == null)
		{
			Collider2D = GetComponent<Collider2D>();
		}
	}

	void OnMouseUpAsButton()
	{
		if(TouchEnabled && Click != null)
		{
			Click();
		}
	}
}
