using UnityEngine;
using System;

/// <summary>
/// Base of the UI tweens TransitionAlpha, TransitionMove and TransitionScale.
/// </summary>
public class BaseTween : MonoBehaviour
{
}

public enum TweenType
{
	Once,
	Loop,
	PingPong
}

/// <summary>
/// One entry of a tween's transitionParams, played by start(forward, trIndex).
/// </summary>
[Serializable]
public class TransitionParams
{
	public float duration = 1;
	public float delay;
	public EaseType easing;
}
