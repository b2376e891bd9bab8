/*
 * Slides a RectTransform's anchoredPosition between from and to over a duration with an easing
 * curve, after an optional delay. With runOnStart set, playback starts from OnEnable and again
 * from Start. start chooses inspector or transitionParams timing. Update eases the position each
 * frame, snaps it at the end and applies Once, Loop or PingPong. A oneTime instance removes itself
 * after its first finish.
 */
using UnityEngine;
using System;

[RequireComponent (typeof (RectTransform))]

public class TransitionMove : BaseTween 
{

	public Vector2 from;
	public Vector2 to;
	public float duration = 1;
	public float delay;
	
	public bool runOnStart = true;
	public bool oneTime = true;
	
	public TweenType type;
	public EaseType easing;
	public UnityEngine.Events.UnityEvent completeAction;
	public TransitionParams[] transitionParams;

	//--------------------------------------------------------

	public bool isRunning_;
	/// <summary>
	/// dir_ and isRunning_ are public, so other code can reverse or halt the tween; Update does
	/// nothing while isRunning_ is false and steps the clock by dir_.
	/// </summary>
	public int dir_ = 1;

	RectTransform rectTransform_;

	float t_;
	TransitionParams currentParam_;

	// ------------------------------------------------------------

	void OnEnable () 
	{
		if (runOnStart) playForward();
	}
	
	void OnDisable()
	{
		// Leaves a repeatable tween's element at from, so the next enable slides from the start; a oneTime
		// tween also gets here when it destroys itself at the end, and stays there.
		if (!oneTime) rectTransform_.anchoredPosition = from;
	}

	void Awake ()
	{
		rectTransform_ = GetComponent<RectTransform>();
	}

	void Start()
	{
		if (runOnStart)
		{
			currentParam_ = new TransitionParams();
			currentParam_.duration = duration;
			currentParam_.delay = delay;
			currentParam_.easing = easing;
			startTransition();
		}
	}

	void Update() 
	{
		if (!isRunning_) return;

		t_ += Time.deltaTime * dir_;

		rectTransform_.anchoredPosition = Easing.changeVector2(from, to, t_, currentParam_.duration, currentParam_.easing);
		if (dir_ == 1 && t_ >= currentParam_.duration ||
			dir_ == -1 && t_ <= 0)
		{
			rectTransform_.anchoredPosition = dir_ == 1 ? to : from;

			switch(type) 
			{
				case TweenType.Once:
					isRunning_ = false;
					// Exceptions from listeners are swallowed, so the tween still stops and a
					// oneTime instance still destroys itself below.
					try{
					completeAction.Invoke();
					completeAction.RemoveAllListeners();
					}
					catch(Exception){
						}
					break;
				case TweenType.Loop:
					// Loop restarts at the end it began from: going forward, t_ goes back to 0 and
					// the position back to from.
					t_ = dir_ == 1 ? 0 : currentParam_.duration;
					rectTransform_.anchoredPosition = dir_ == 1 ? from : to;
					completeAction.Invoke();
					break;
				case TweenType.PingPong:
					// PingPong keeps the clock at the end just reached and reverses, so the next
					// frames run back toward the other end.
					t_ = dir_ == 1 ? currentParam_.duration : 0;
					dir_ *= -1;
					completeAction.Invoke();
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
		if (trIndex == -1 || trIndex >= transitionParams.Length) 
		{
			currentParam_ = new TransitionParams();
			currentParam_.duration = duration;
			currentParam_.delay = delay;
			currentParam_.easing = easing;
		}
		else currentParam_ = transitionParams[trIndex];

		t_ = forward ? 0f : currentParam_.duration;
		dir_ = forward ? 1 : -1;

		startTransition();
	}

	public void resetPositionToBegin() 
	{
		rectTransform_.anchoredPosition = from;
	}

	public void resetPositionToEnd() 
	{
		rectTransform_.anchoredPosition = to;
	}
}
