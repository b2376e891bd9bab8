using UnityEngine;
using System;

public enum SwipeDirection
{
	None,
	Up,
	Down,
	Left,
	Right,
	UpLeft,
	UpRight,
	DownLeft,
	DownRight
}

public class SwipeAction
{
	public SwipeDirection direction;
}

/// <summary>
/// Reads the finger each frame and raises onSwipe for a drag of at least minSwipeDistance, onLongPress for a
/// touch held still for longPressTime and onTap for a shorter touch. It counts unscaled time, so it works
/// while the game is paused.
/// </summary>
public class SwipeManager : MonoBehaviour
{
	public float minSwipeDistance = 50;
	public float longPressTime = 0.5f;

	public event Action<SwipeAction> onSwipe;
	public event Action<SwipeAction> onLongPress;
	public event Action<SwipeAction> onTap;

	// The sectors of 45 degrees, counterclockwise from the right.
	static readonly SwipeDirection[] sectors = { SwipeDirection.Right, SwipeDirection.UpRight, SwipeDirection.Up, SwipeDirection.UpLeft,
		SwipeDirection.Left, SwipeDirection.DownLeft, SwipeDirection.Down, SwipeDirection.DownRight };

	bool touching;
	bool longPressed;
	float heldTime;
	Vector2 startPosition;

	void Update()
	{
		Vector2 position = Input.mousePosition;
		if (Input.GetMouseButton(0))
		{
			if (!touching)
			{
				touching = true;
				longPressed = false;
				heldTime = 0;
				startPosition = position;
				return;
			}
			heldTime += Time.unscaledDeltaTime;
			if (!longPressed && heldTime >= longPressTime && (position - startPosition).magnitude < minSwipeDistance)
			{
				longPressed = true;
				Raise(onLongPress, SwipeDirection.None);
			}
		}
		else if (touching)
		{
			touching = false;
			Vector2 drag = position - startPosition;
			if (drag.magnitude >= minSwipeDistance)
			{
				double angle = Math.Atan2(drag.y, drag.x) * 180 / Math.PI;
				Raise(onSwipe, sectors[((int)Math.Round(angle / 45) + 8) % 8]);
			}
			else if (!longPressed)
			{
				Raise(onTap, SwipeDirection.None);
			}
		}
	}

	void Raise(Action<SwipeAction> handler, SwipeDirection direction)
	{
		if (handler != null)
		{
			handler(new SwipeAction { direction = direction });
		}
	}
}
