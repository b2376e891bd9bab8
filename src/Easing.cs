using UnityEngine;
using System;

public enum EaseType
{
	Linear,
	QuadIn,
	QuadOut,
	QuadInOut
}

/// <summary>
/// The value at time t of a tween from `from` to `to` lasting `duration`: `from` at t = 0, `to` at t = duration.
/// </summary>
public static class Easing
{
	public static float changeValue(float from, float to, float t, float duration, EaseType easing)
	{
		float p = duration <= 0 ? 1 : Math.Clamp(t / duration, 0f, 1f);
		switch (easing)
		{
			case EaseType.QuadIn:
				p = p * p;
				break;
			case EaseType.QuadOut:
				p = p * (2 - p);
				break;
			case EaseType.QuadInOut:
				p = p < 0.5f ? 2 * p * p : 1 - 2 * (1 - p) * (1 - p);
				break;
		}
		return from + (to - from) * p;
	}

	public static Vector2 changeVector2(Vector2 from, Vector2 to, float t, float duration, EaseType easing)
	{
		return new Vector2(changeValue(from.x, to.x, t, duration, easing), changeValue(from.y, to.y, t, duration, easing));
	}

	public static Vector3 changeVector3(Vector3 from, Vector3 to, float t, float duration, EaseType easing)
	{
		return new Vector3(changeValue(from.x, to.x, t, duration, easing), changeValue(from.y, to.y, t, duration, easing), changeValue(from.z, to.z, t, duration, easing));
	}
}
