using UnityEngine;

/// <summary>
/// Keeps the one instance of T, found in the scene on first use when Awake has not run yet.
/// </summary>
public class SingletonMonoBehaviour<T> : MonoBehaviour where T : MonoBehaviour
{
	static T instance;

	public static T Instance
	{
		get
		{
			// A destroyed instance compares equal to null, so a new one is looked up.
			if(instance == null)
			{
				instance = FindObjectOfType<T>();
			}
			return instance;
		}
	}

	public static bool HasInstance()
	{
		return Instance != null;
	}

	protected virtual void Awake()
	{
		instance = this as T;
	}

	protected virtual void Start()
	{
	}
}
