/*
 * Runs a scripted gameplay tutorial as a step counter driven by gestures from a SwipeManager on
 * the same object. Start disables touch input, subscribes the swipe, long-press and tap handlers
 * and schedules the first prompt. Each step method shows a hint object and a prompt text, and the
 * handlers advance step when the expected gesture arrives. Time is frozen with timeScale while the
 * player reads the slide prompt and resumed by an upward swipe. Update schedules the second aiming
 * step once the slide step is reached.
 */
using UnityEngine;
using UnityEngine.UI;

public class Tutorial : MonoBehaviour
{

	public Text _text;
	public GameObject pointingArrow;
	public GameObject pressingFinger;
	public GameObject aimingAnim;
	public GameObject TutorialTarget;
	public GameObject blinkingArrows;
	public TouchControls controls;
	public ScreenFader screen;
	SwipeDirection direction;
	/// <summary>
	/// Current tutorial stage, set by the step methods: 1 aim, 2 tap, 3 hit, 4 move, 5 second aim,
	/// 6 second hit; it stays 0 until FirstAim runs.
	/// </summary>
	public int step;
	/// <summary>
	/// Counts direction changes within an aiming step; shared by steps 1 and 5 and reset to 0 when
	/// step 1 ends.
	/// </summary>
	int aiming_steps;

	void Awake() 
	{
		
	}

	void clearHUD() 
	{
		var hud = GameObject.Find ("PlayerTurn");
		hud.SetActive (false);
	}


	// Use this for initialization
	void Start ()
	{
		controls.TouchOn = false;

		SwipeManager gestureManager = GetComponent<SwipeManager>();

		gestureManager.onSwipe += HandleSwipe;
		gestureManager.onLongPress += HandleLongPress;
		gestureManager.onTap += HandleTap;
		Invoke ("clearHUD", 0.5f);
		Invoke ("FirstAim", 2);
	}

	public void Pause()
	{
		Time.timeScale = 0;
	}

	public void Play()
	{
		Time.timeScale = 1;
	}

	// shows the user how to aim
	public void FirstAim()
	{
		controls.TouchOn = false;

		step = 1;

		aimingAnim.SetActive (true);
		// The text's parent holds the prompt panel, so toggling it shows or hides the whole box.
		_text.transform.parent.gameObject.SetActive (true);
		_text.text = "Slide your finger left and right to aim your players shot";
			
	}

	// shows the user the tap and hold in the middle
	public void FirstClick()
	{
		step = 2;
		pressingFinger.SetActive (true);
		_text.transform.parent.gameObject.SetActive (true);
		_text.text = "Tap the screen to throw the ball up";
	}

	// shows the user to hit the ball
	public void FirstSlide()
	{
		step = 3;
		// Touch input returns here, and step 3 is what lets Update schedule SecondAim.
		controls.TouchOn = true;
		pressingFinger.SetActive (false);
		pointingArrow.SetActive (true);
		_text.transform.parent.gameObject.SetActive (true);
		_text.text = "Slide your finger Up to hit";
	}

	// shows the user how to move the ball in the air
	public void MoveBall()
	{
		step = 4;
		pointingArrow.SetActive (false);
		aimingAnim.SetActive (true);
		_text.transform.parent.gameObject.SetActive (true);
		_text.text = "Slide finger to move the ball right and left";
	}

	// shows the user how to aim again
	public void SecondAim()
	{
		step = 5;
		blinkingArrows.SetActive (false);
		aimingAnim.SetActive (true);
		_text.transform.parent.gameObject.SetActive (true);
		_text.text = "Slide your finger left and right to aim your players shot";
	}

	// show the user to hit the ball again
	public void SecondSlide()
	{
		step = 6;
		aimingAnim.SetActive (false);
		pointingArrow.SetActive (true);
		_text.transform.parent.gameObject.SetActive (true);
		_text.text = "Slide your finger Up to hit";
	}

	public void Finish()
	{
		pressingFinger.SetActive (true);
		pointingArrow.SetActive (false);
		_text.transform.parent.gameObject.SetActive (false);
		_text.text = string.Empty;
	}

	void Over()
	{
	}

	private void HandleSwipe(SwipeAction swipeAction)
	{
		// Down swipes are ignored in every step.
		if (swipeAction.direction == SwipeDirection.Down || 
			swipeAction.direction == SwipeDirection.DownRight || 
			swipeAction.direction == SwipeDirection.DownLeft) 
		{

		}
		else if (swipeAction.direction == SwipeDirection.Up ||
			swipeAction.direction == SwipeDirection.UpLeft || 
			swipeAction.direction == SwipeDirection.UpRight)
		{
			if (step == 3) {
				_text.text = string.Empty;
				_text.transform.parent.gameObject.SetActive (false);
				Play();
				pointingArrow.SetActive (false);
				blinkingArrows.SetActive (true);
			}

			// Any upward swipe from step 4 on calls Finish, including during the second aim.
			if (step >= 4) {
				Finish ();
			}
		}
		else if (swipeAction.direction == SwipeDirection.Right || swipeAction.direction == SwipeDirection.Left ||
			swipeAction.direction == SwipeDirection.UpLeft || swipeAction.direction == SwipeDirection.UpRight ||
			swipeAction.direction == SwipeDirection.DownRight || swipeAction.direction == SwipeDirection.DownLeft) 
		{
			// Only Left and Right reach this branch, because the earlier branches take the
			// diagonals.
			if (step == 1) 
			{
				switch (aiming_steps) 
				{
				// The first sideways swipe records its direction and turns touch input on.
				case 0:
					{
						controls.TouchOn = true;
						direction = swipeAction.direction;
						aiming_steps = 1;
						break;
					}

				case 1:
					{
						// Swiping back the other way finishes the first aim; the tap step follows
						// a second later.
						if (direction != swipeAction.direction) {
							aimingAnim.SetActive (false);
							_text.transform.parent.gameObject.SetActive (false);
							_text.text = string.Empty;
							aiming_steps = 0;
							Invoke ("FirstClick", 1);
						}
						break;
					}
				case 2:
					{
						if (direction != swipeAction.direction) {
							direction = swipeAction.direction;							
							aiming_steps = 3;
						}
						break;
					}

				case 3:
					{
						if (direction != swipeAction.direction) {
							aimingAnim.SetActive (false);
							_text.transform.parent.gameObject.SetActive (false);
							_text.text = string.Empty;
							aiming_steps = 0;
							Invoke ("FirstClick", 1);
						}
						break;
					}
				}
			}

			if (step == 5) 
			{
				switch (aiming_steps) 
				{
				// The second aim needs three changes of direction: case 0 records the first, cases
				// 1 and 2 record each change, and case 3 moves on to SecondSlide.
				case 0:
					{
						controls.TouchOn = true;
						direction = swipeAction.direction;
						aiming_steps = 1;
						break;
					}

				case 1:
					{
						if (direction != swipeAction.direction) {
							direction = swipeAction.direction;
							aiming_steps = 2;
						}
						break;
					}
				case 2:
					{
						if (direction != swipeAction.direction) {
							direction = swipeAction.direction;
							aiming_steps = 3;
						}
						break;
					}

				case 3:
					{
						if (direction != swipeAction.direction) {
							SecondSlide ();
						}
						break;
					}
				}
			}
		}
		}

	private void HandleLongPress(SwipeAction swipeAction)
	{
		Debug.LogFormat("HandleLongPress: {0}", swipeAction);		
	}

	private void HandleTap(SwipeAction swipeAction)
	{
		Debug.LogFormat("HandleTap: {0}", swipeAction);

		if (step == 2 && controls.TouchOn)
		{
			// Input is turned off so extra taps do nothing; FirstSlide at 0.9s shows its prompt
			// just before Pause at 1s freezes time, and FirstSlide turns input back on.
			controls.TouchOn = false;
			_text.text = string.Empty;
			_text.transform.parent.gameObject.SetActive (false);
			Invoke ("Pause", 1);
			Invoke ("FirstSlide", 0.9f);
		}
	}

	void OnLevelWasLoaded (int level)
	{
		Debug.Log ("LevelLoaded:" + level);
		if (level == 1) {

		}
	}
	
	// Update is called once per frame
	void Update ()
	{
		// Schedules SecondAim once while this holds; Invoke runs on scaled time, so it waits out the pause.
		if (step == 3 && screen.sceneStarting == false && !IsInvoking ("SecondAim")) 
		{
			Invoke ("SecondAim", 2);
		}
	}
}
