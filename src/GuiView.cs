using UnityEngine;

/// <summary>
/// A view whose sequences are the named clips of its Animation: Intro shows it, Outro hides it.
/// </summary>
public class GuiView : MonoBehaviour
{
	public bool TouchEnabled = true;

	public bool Visible { get; private set; }
	public bool Hiding { get; private set; }

	Animation animation;
	string currentSequence;

	Animation Animation
	{
		get
		{
			if(animation == null)
			{
				animation = GetComponent<Animation>();
			}
			return animation;
		}
	}

	public bool IsPlaying { get { return Animation != null && Animation.isPlaying; } }

	public bool IsPlayingSequence(string name)
	{
		return Animation != null && Animation.IsPlaying(name);
	}

	public void Play(string name)
	{
		currentSequence = name;
		if(Animation != null)
		{
			Animation.Play(name);
		}
	}

	public void StopCurrentSequence()
	{
		if(currentSequence != null && IsPlayingSequence(currentSequence))
		{
			Animation.Stop();
		}
	}

	protected virtual void Start()
	{
	}

	protected virtual void Update()
	{
		// A hide ends once the Outro has played.
		if(Hiding && !IsPlaying)
		{
			Visible = false;
			Hiding = false;
		}
	}

	public virtual void Show()
	{
		Visible = true;
		Hiding = false;
	}

	public virtual void ShowAnimated()
	{
		Show();
		Play("Intro");
	}

	public virtual void HideAnimated()
	{
		Hiding = true;
		Play("Outro");
	}

	public virtual bool OnMenuButton()
	{
		return false;
	}

	public virtual bool HandlesMenuButton()
	{
		return false;
	}
}
