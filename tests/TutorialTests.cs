/*
 * Drives the tutorial UI pieces through Scene's simulated frames and finger: AutoType's
 * letter-by-letter typing, the Tutorial lesson's steps as swipes and taps arrive through a
 * SwipeManager, ScreenFader's opening fade, and SwipeManager's gesture classification. Objects are
 * built inactive with Make, wired up, then activated, so their start-up code sees the fields
 * already set. Timing is checked by running whole 60 Hz frames and asserting between runs.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class TutorialTests : Scene
{
	[Fact]
	public void AutoTypeTypesLetterByLetterAndStartsOverOnANewMessage()
	{
		var go = Make("Typer");
		var typer = go.AddComponent<AutoType>();
		typer._text = go.AddComponent<Text>();
		go.SetActive(true);
		typer.TypeMessage("Hey");
		Run(0.1f);
		Assert.Equal("H", typer._text.text);
		// The checks at 6 and then 15 frames bracket the per-letter delay without pinning its
		// exact value.
		Run(0.15f);
		Assert.Equal("He", typer._text.text);
		// A new message replaces the old text with its first letter at once, before any frame
		// runs.
		typer.TypeMessage("Yo");
		Assert.Equal("Y", typer._text.text);
		Run(1);
		Assert.Equal("Yo", typer._text.text);
	}

	[Fact]
	public void TheLessonLeadsFromAimToHitThroughSwipesAndATap()
	{
		// The lesson is expected to hide an object with this name within 0.6 s.
		var hud = new GameObject("PlayerTurn");
		var panel = Make("Panel");
		var hint = new GameObject("Hint");
		// The hint sits under the panel, so the panel's active flag shows whether the hint is
		// displayed.
		hint.transform.parent = panel.transform;
		var go = Make("Tutorial");
		var lesson = go.AddComponent<Tutorial>();
		go.AddComponent<SwipeManager>();
		lesson._text = hint.AddComponent<Text>();
		lesson.pointingArrow = Make("Arrow");
		lesson.pressingFinger = Make("Finger");
		lesson.aimingAnim = Make("Aim");
		lesson.blinkingArrows = Make("Blink");
		lesson.controls = new GameObject("Controls").AddComponent<TouchControls>();
		var fader = new GameObject("Fader");
		fader.AddComponent<Image>();
		lesson.screen = fader.AddComponent<ScreenFader>();
		go.SetActive(true);

		Run(0.6f);
		Assert.False(hud.activeSelf);
		Run(1.5f);
		Assert.True(lesson.aimingAnim.activeSelf && panel.activeSelf);
		Assert.Equal("Slide your finger left and right to aim your players shot", lesson._text.text);
		// One swipe left and one swipe right complete the aiming step.
		Swipe(-200, 0);
		Swipe(200, 0);
		Assert.False(lesson.aimingAnim.activeSelf);
		Run(1.1f);
		Assert.True(lesson.pressingFinger.activeSelf);
		Assert.Equal("Tap the screen to throw the ball up", lesson._text.text);
		Finger(true, 500, 500);
		Finger(false, 500, 500);
		Run(1.1f);
		// Game time stays frozen while the lesson waits for the hit swipe, and that swipe sets it
		// back to 1.
		Assert.Equal(0, Time.timeScale);
		Assert.True(lesson.pointingArrow.activeSelf);
		Assert.Equal("Slide your finger Up to hit", lesson._text.text);
		Swipe(0, 200);
		Assert.Equal(1, Time.timeScale);
		Assert.True(lesson.blinkingArrows.activeSelf);
		Assert.False(panel.activeSelf);
		Run(2.1f);
		Assert.Equal(5, lesson.step);
		Assert.False(lesson.blinkingArrows.activeSelf);
		// Three alternating swipes leave step 5 unchanged; only the fourth one moves the lesson
		// on.
		Swipe(-200, 0);
		Swipe(200, 0);
		Swipe(-200, 0);
		Assert.Equal(5, lesson.step);
		Swipe(200, 0);
		Assert.Equal(6, lesson.step);
		// Step 6 does not advance on time alone; it needs the upward swipe.
		Run(2);
		Assert.Equal(6, lesson.step);
		Assert.True(lesson.pointingArrow.activeSelf);
		Swipe(0, 200);
		Assert.False(panel.activeSelf || lesson.pointingArrow.activeSelf);
		Assert.True(lesson.pressingFinger.activeSelf);
	}

	[Fact]
	public void TheScreenFadesFromOpaqueToClearAtSceneStart()
	{
		var go = Make();
		var image = go.AddComponent<Image>();
		var fader = go.AddComponent<ScreenFader>();
		go.SetActive(true);
		Run(0.5f);
		// After 0.5 s of the opening fade, alpha is halfway from opaque to clear.
		Assert.Equal(0.5f, image.color.a, 0.02f);
		Assert.True(fader.sceneStarting);
		Run(0.6f);
		Assert.Equal(0, image.color.a);
		Assert.False(fader.sceneStarting);
	}

	static List<string> Gestures()
	{
		// Events are recorded as strings in the order they fire, and the returned list keeps
		// filling as frames run.
		var seen = new List<string>();
		var go = Make();
		var manager = go.AddComponent<SwipeManager>();
		manager.onSwipe += a => seen.Add(a.direction.ToString());
		manager.onTap += a => seen.Add("Tap");
		manager.onLongPress += a => seen.Add("LongPress");
		go.SetActive(true);
		return seen;
	}

	/// <summary>
	/// Each case lands in one of eight 45-degree sectors; for example, (-100, 60) points at about
	/// 149 degrees, inside the 112.5 to 157.5 sector around 135 that means UpLeft.
	/// </summary>
	[Theory]
	[InlineData(100, 10, SwipeDirection.Right)]
	[InlineData(-100, 60, SwipeDirection.UpLeft)]
	[InlineData(-100, -10, SwipeDirection.Left)]
	[InlineData(10, -100, SwipeDirection.Down)]
	[InlineData(100, -80, SwipeDirection.DownRight)]
	public void ASwipeTakesTheDirectionOfIts45DegreeSector(float dx, float dy, SwipeDirection direction)
	{
		var seen = Gestures();
		Swipe(dx, dy);
		Assert.Equal(new[] { direction.ToString() }, seen);
	}

	[Fact]
	public void AShortTouchIsATapAndOneHeldStillALongPressWhilePausedToo()
	{
		var seen = Gestures();
		// Gestures are still recognised while game time is frozen. A 0.3 s touch that moves 20 px
		// counts as a tap, while a 0.6 s still touch reports a long press before release, and
		// release adds nothing.
		Time.timeScale = 0;
		Finger(true, 500, 500, 0.3f);
		Finger(false, 520, 500);
		Finger(true, 500, 500, 0.6f);
		Assert.Equal(new[] { "Tap", "LongPress" }, seen);
		Finger(false, 500, 500);
		Assert.Equal(2, seen.Count);
	}
}
