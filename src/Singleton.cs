using UnityEngine;

/// <summary>
/// Base of the scene's one-of-a-kind components; Instance finds the scene's one T and keeps it while it lives.
/// </summary>
public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
	static T instance;

	public static T Instance
	{
		get
		{
			if (!instance)
			{
				instance = (T)FindObjectOfType(typeof(T));
			}
			return instance;
		}
	}
}
