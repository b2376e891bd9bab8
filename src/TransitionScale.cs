/*
 * Eases a RectTransform's localScale between from and to over a duration and curve, after an
 * optional delay. Start plays when runOnStart is set, and OnEnable also plays repeatable tweens.
 * start picks inspector or transitionParams timing. Update advances the clock, snaps at the end
 * and handles Once, Loop or PingPong. Disabling a repeatable tween puts back the scale saved on
 * enable.
 */
using UnityEngine;


public class TransitionScale : BaseTween 
{

	public Vector3 from;
	public Vector3 to;
	public float duration = 1;
	public float delay;

	public bool runOnStart = true;
	public bool oneTime = true;

	public TweenType type;
	public EaseType easing;
	public UnityEngine.Events.UnityEvent completeAction;
	public TransitionParams[] transitionParams;

	//--------------------------------------------------------

	bool isRunning_;
	int dir_ = 1;

	RectTransform transform_;

	float t_;
	TransitionParams currentParam_;
	Vector3 OriginalScale;

	// ------------------------------------------------------------

	void OnEnable () 
	{		
		// Captured before playForward, so the scale restored on disable is the one before this
		// tween ran; a oneTime tween keeps its end scale when it destroys itself.
		OriginalScale = transform.localScale;
		if (!oneTime && runOnStart) 
		{			
			playForward();
		}
	}

	void OnDisable()
	{		
		if (!oneTime) transform.localScale = OriginalScale;
	}

	void Awake ()
	{
		transform_ = transform.GetComponent<RectTransform>();
	}

	void Start()
	{
		if (runOnStart) 
		{			
			// Start builds its parameters here without resetting t_ or dir_, so it runs from their
			// current values, 0 and 1 on a fresh component.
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

		transform_.localScale = Easing.changeVector3(from, to, t_, currentParam_.duration, currentParam_.easing);
		if (dir_ == 1 && t_ >= currentParam_.duration ||
			dir_ == -1 && t_ <= 0)
		{
			transform_.localScale = dir_ == 1 ? to : from;

			switch(type) 
			{
				case TweenType.Once:
					isRunning_ = false;					
					completeAction.Invoke();
					completeAction.RemoveAllListeners();
					break;
				case TweenType.Loop:
					// Example Loop, forward, duration 1: at t_ 1.1 the scale snaps to to, then t_
					// returns to 0 and the scale to from for the next pass.
					t_ = dir_ == 1 ? 0 : currentParam_.duration;
					transform_.localScale = dir_ == 1 ? from : to;
					completeAction.Invoke();
					break;
				case TweenType.PingPong:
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
		// A zero or negative delay starts in the same frame; otherwise Invoke sets isRunning_
		// after delay seconds of scaled time.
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
		// An index of -1, or one at least the array length, falls back to the inspector duration,
		// delay and easing.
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
		transform_.localScale = from;
	}

	public void resetPositionToEnd() 
	{
		transform_.localScale = to;
	}
}
