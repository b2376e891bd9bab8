/*
 * Fades the alpha of whichever visual component the object carries, over a duration and with an
 * easing curve, after an optional delay. start takes its timing from the inspector fields or from
 * one transitionParams entry, then sets the clock and direction. startTransition then sets
 * isRunning_ at once or through a delayed Invoke. While running, Update advances the clock each
 * frame and eases alpha between from and to. At either end it snaps to the exact value, applies
 * Once, Loop or PingPong, and invokes completeAction.
 */
using UnityEngine;

public class TransitionAlpha : BaseTween 
{
	public float from = 1;
	public float to;
	public float duration = 1;
	public float delay;
	public bool runOnStart = true;
	public bool oneTime = true;
	public bool useDelayInLoop;
	public TweenType type;
	public EaseType easing;
	public UnityEngine.Events.UnityEvent completeAction;
	public TransitionParams[] transitionParams;

	//--------------------------------------------------------

	bool isRunning_;
	int dir_ = 1;

	UnityEngine.UI.Image image_;
	SpriteRenderer spRend_;
	UnityEngine.UI.Text text_;
	CanvasGroup canvasGroup_;

	float t_;
	Color temp_;
	TransitionParams currentParam_;

	/// <summary>
	/// Uses the first component present, in the order Image, SpriteRenderer, Text, then
	/// CanvasGroup; for a CanvasGroup only alpha is read and written, so the getter's black RGB is
	/// discarded.
	/// </summary>
	Color target 
	{
		get 
		{
			if (image_) return image_.color;
			if (spRend_) return spRend_.color;
			if (text_) return text_.color;
			return new Color(0, 0, 0, canvasGroup_.alpha);
		}
		set 
		{
			if (image_) 
			{
				image_.color = value;
			}
			else if (spRend_) 
			{
				spRend_.color = value;
			}
			else if (text_) 
			{
				text_.color = value;
			}
			else 
			{
				canvasGroup_.alpha = value.a;
			}
		}
	}

	// ------------------------------------------------------------

	void OnEnable () 
	{
		if (!oneTime && runOnStart) 
		{
			playForward();
		}
	}

	void Awake ()
	{
		image_ = GetComponent<UnityEngine.UI.Image>();
		text_ = GetComponent<UnityEngine.UI.Text>();
		spRend_ = GetComponent<SpriteRenderer>();
		canvasGroup_ = GetComponent<CanvasGroup>();
	}

	void Update() 
	{
		if (!isRunning_) return;

		t_ += Time.deltaTime * dir_;

		temp_ = target;
		temp_.a = Easing.changeValue(from, to, t_, currentParam_.duration, currentParam_.easing);
		target = temp_;

		// Example: duration 1, forward, frames of 0.3s give t_ 0.3, 0.6, 0.9, 1.2; at 1.2 the end
		// is passed, so alpha is set exactly to to.
		if (dir_ == 1 && t_ >= currentParam_.duration ||
			dir_ == -1 && t_ <= 0)
		{
			temp_ = target;
			temp_.a = dir_ == 1 ? to : from;
			target = temp_;

			switch(type) 
			{
				case TweenType.Once:
					isRunning_ = false;
					completeAction.Invoke();
					completeAction.RemoveAllListeners();
					break;
				case TweenType.Loop:
					t_ = dir_ == 1 ? 0 : currentParam_.duration;
					temp_ = target;
					temp_.a = dir_ == 1 ? from : to;
					target = temp_;
					completeAction.Invoke();
					// Restarting through startTransition makes each repeat wait the delay again.
					if (useDelayInLoop)
					{
						isRunning_ = false;
						startTransition();
					}
					break;
				case TweenType.PingPong:
					t_ = dir_ == 1 ? currentParam_.duration : 0;
					dir_ *= -1;
					completeAction.Invoke();
					if (useDelayInLoop)
					{
						isRunning_ = false;
						startTransition();
					}
					break;
			}

			if (oneTime) 
			{
				Destroy(this);
			}
		}
	}

	void delayStart() 
	{
		isRunning_ = true;	
	}

	void startTransition() 
	{
		if (currentParam_.delay <= 0) 
		{
			currentParam_.delay = 0;
			isRunning_ = true;	
		}
		else Invoke("delayStart", currentParam_.delay);
	}

	public void playForward() 
	{
		start(true);
	}

	public void playReverse() 
	{
		start(false);
	}

	public void start(bool forward = true, int trIndex = -1)
	{
		// A trIndex of -1, or one past the end of the array, uses the inspector fields instead of
		// an entry.
		if (trIndex == -1 || trIndex >= transitionParams.Length) 
		{
			currentParam_ = new TransitionParams();
			currentParam_.duration = duration;
			currentParam_.delay = delay;
			currentParam_.easing = easing;
		}
		else currentParam_ = transitionParams[trIndex];

		t_ = forward ? 0 : currentParam_.duration;
		dir_ = forward ? 1 : -1;

		startTransition();
	}

	public void resetAlphaToBegin() 
	{
		temp_ = target;
		temp_.a = from;
		target = temp_;
	}

	public void resetAlphaToEnd() 
	{
		temp_ = target;
		temp_.a = to;
		target = temp_;
	}
}
