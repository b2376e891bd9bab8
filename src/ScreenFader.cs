using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Fades the full-screen Image on its object from opaque to clear over fadeTime when the scene starts;
/// sceneStarting stays true until the fade ends.
/// </summary>
public class ScreenFader : MonoBehaviour
{
	public float fadeTime = 1;
	public bool sceneStarting = true;

	Image image_;

	void Awake()
	{
		image_ = GetComponent<Image>();
		Color color = image_.color;
		color.a = 1;
		image_.color = color;
	}

	void Update()
	{
		if (!sceneStarting) return;

		Color color = image_.color;
		color.a -= Time.deltaTime / fadeTime;
		if (color.a <= 0)
		{
			color.a = 0;
			sceneStarting = false;
		}
		image_.color = color;
	}
}
