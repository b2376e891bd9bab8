/*
 * Checks the TransitionAlpha, TransitionMove and TransitionScale tweens and Easing.changeValue by
 * stepping 60 Hz frames. Tween adds the component to an inactive object, lets the lambda set its
 * fields, then activates it, so the settings are in place before the tween starts. The expected
 * values follow a one-second run: at 0.5 s an alpha from 1 to 0 reads 0.5, and a move to 100 reads
 * 50. Loop, ping-pong, delay, reverse play and disable are each checked at points within and after
 * a turn.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class TweenTests : Scene
{
	static T Tween<T>(Action<T> set, GameObject go = null) where T : BaseTween
	{
		// With no object given, a fresh inactive one is made.
		go = go ?? Make();
		var tween = go.AddComponent<T>();
		set(tween);
		go.SetActive(true);
		return tween;
	}

	[Fact]
	public void AlphaFadesAnImageOnceAndFiresCompleteOnce()
	{
		int completed = 0;
		var go = Make();
		var image = go.AddComponent<Image>();
		// With default settings, the fade runs once, fires complete once and removes its own
		// component.
		Tween<TransitionAlpha>(t => t.completeAction.AddListener(() => completed++), go).playForward();
		Run(0.5f);
		Assert.Equal(0.5f, image.color.a, 0.02f);
		Run(1);
		Assert.Equal(0, image.color.a);
		Assert.Equal(1, completed);
		Assert.Null(go.GetComponent<TransitionAlpha>());
	}

	[Theory]
	[InlineData(typeof(SpriteRenderer))]
	[InlineData(typeof(Text))]
	[InlineData(typeof(CanvasGroup))]
	public void AlphaWritesTheComponentItFinds(Type type)
	{
		var go = Make();
		var target = go.AddComponent(type);
		// The alpha is read from whichever of the three component kinds was added.
		Func<float> alpha = () => target is CanvasGroup ? ((CanvasGroup)target).alpha : target is Text ? ((Text)target).color.a : ((SpriteRenderer)target).color.a;
		var tween = Tween<TransitionAlpha>(t => { }, go);
		// The alpha is reset to its end value, 0, so reverse play climbs back: 0.25 after 0.25 s.
		tween.resetAlphaToEnd();
		Assert.Equal(0, alpha());
		tween.playReverse();
		Run(0.25f);
		Assert.Equal(0.25f, alpha(), 0.02f);
	}

	[Fact]
	public void AlphaLoopWaitsItsDelayBeforeEachTurn()
	{
		var go = Make();
		var image = go.AddComponent<Image>();
		// Values by elapsed time: at 0.25 s the delay still holds 1; at 1.0 s the fade is 0.5 s
		// in, so 0.5; at 1.75 s the next turn's delay holds 1 again; at 2.5 s it reads 0.5 again.
		Tween<TransitionAlpha>(t => { t.oneTime = false; t.type = TweenType.Loop; t.delay = 0.5f; t.useDelayInLoop = true; }, go);
		Run(0.25f);
		Assert.Equal(1, image.color.a);
		Run(0.75f);
		Assert.Equal(0.5f, image.color.a, 0.02f);
		Run(0.75f);
		Assert.Equal(1, image.color.a);
		Run(0.75f);
		Assert.Equal(0.5f, image.color.a, 0.05f);
	}

	[Fact]
	public void AlphaPingPongsWithAnEntryOfTransitionParams()
	{
		var go = Make();
		var image = go.AddComponent<Image>();
		// One entry sets a 2 s duration with QuadIn. At 1 s the progress is 0.5, eased to 0.25, so
		// alpha is 0.75, and the return leg reads the same 1 s into it.
		var alpha = Tween<TransitionAlpha>(t => { t.oneTime = t.runOnStart = false; t.type = TweenType.PingPong; t.transitionParams = new[] { new TransitionParams { duration = 2, easing = EaseType.QuadIn } }; }, go);
		alpha.start(true, 0);
		Run(1);
		Assert.Equal(0.75f, image.color.a, 0.02f);
		Run(2);
		Assert.Equal(0.75f, image.color.a, 0.02f);
	}

	[Fact]
	public void MoveSlidesPingPongAndGoesBackToFromOnDisable()
	{
		// The move reads 50 going out at 0.5 s and 50 again coming back at 1.5 s; near 1.95 s it
		// is below 10. Disabling resets it to its start position, 0.
		var move = Tween<TransitionMove>(t => { t.to = new Vector2(100, 0); t.oneTime = false; t.type = TweenType.PingPong; });
		var rect = move.GetComponent<RectTransform>();
		Run(0.5f);
		Assert.Equal(50, rect.anchoredPosition.x, 2f);
		Run(1);
		Assert.Equal(50, rect.anchoredPosition.x, 2f);
		Run(0.45f);
		Assert.True(rect.anchoredPosition.x < 10);
		move.gameObject.SetActive(false);
		Assert.Equal(0, rect.anchoredPosition.x);
	}

	[Fact]
	public void OneTimeMoveAndScaleKeepTheirEndWhenTheyDestroyThemselves()
	{
		var move = Tween<TransitionMove>(t => t.to = new Vector2(100, 0));
		var grow = Make();
		grow.AddComponent<RectTransform>();
		Tween<TransitionScale>(t => { t.from = Vector3.one; t.to = new Vector3(2, 2, 2); }, grow);
		// After 1.1 s both one-time tweens are done and must keep their end values.
		Run(1.1f);
		Assert.Null(move.gameObject.GetComponent<TransitionMove>());
		Assert.Equal(100, move.GetComponent<RectTransform>().anchoredPosition.x);
		Assert.Equal(2, grow.transform.localScale.x);
	}

	[Fact]
	public void LoopsPlayedInReverseTurnOnceADuration()
	{
		int completed = 0;
		var fade = Make();
		var image = fade.AddComponent<Image>();
		var alpha = Tween<TransitionAlpha>(t => { t.oneTime = t.runOnStart = false; t.type = TweenType.Loop; t.completeAction.AddListener(() => completed++); }, fade);
		var move = Tween<TransitionMove>(t => { t.to = new Vector2(100, 0); t.oneTime = t.runOnStart = false; t.type = TweenType.Loop; t.completeAction.AddListener(() => completed++); });
		var grow = Make();
		grow.AddComponent<RectTransform>();
		var scale = Tween<TransitionScale>(t => { t.from = Vector3.one; t.to = new Vector3(2, 2, 2); t.oneTime = t.runOnStart = false; t.type = TweenType.Loop; t.completeAction.AddListener(() => completed++); }, grow);
		// Each reversed loop finishes a turn within 1.5 s and is halfway through the next one:
		// alpha 0.5, x 50, scale 1.5.
		alpha.playReverse();
		move.playReverse();
		scale.playReverse();
		Run(1.5f);
		Assert.Equal(3, completed);
		Assert.Equal(0.5f, image.color.a, 0.02f);
		Assert.Equal(50, move.GetComponent<RectTransform>().anchoredPosition.x, 2f);
		Assert.Equal(1.5f, grow.transform.localScale.x, 0.02f);
	}

	[Fact]
	public void ScaleGrowsLoopsAndReturnsToItsScaleOnDisable()
	{
		var go = Make();
		go.AddComponent<RectTransform>().localScale = new Vector3(3, 3, 3);
		// The scale keeps its original 3 during the 0.5 s delay, reads 1.5 at 1.0 s and again at
		// 2.0 s, and returns to 3 when disabled.
		var scale = Tween<TransitionScale>(t => { t.from = Vector3.one; t.to = new Vector3(2, 2, 2); t.oneTime = false; t.type = TweenType.Loop; t.delay = 0.5f; }, go);
		Run(0.5f);
		Assert.Equal(3, go.transform.localScale.x);
		Run(0.5f);
		Assert.Equal(1.5f, go.transform.localScale.x, 0.02f);
		Run(1);
		Assert.Equal(1.5f, go.transform.localScale.x, 0.02f);
		go.SetActive(false);
		Assert.Equal(3, go.transform.localScale.x);
	}

	[Theory]
	[InlineData(EaseType.Linear, 0.5f, 0.25f)]
	[InlineData(EaseType.QuadIn, 0.25f, 0.0625f)]
	[InlineData(EaseType.QuadOut, 0.75f, 0.4375f)]
	[InlineData(EaseType.QuadInOut, 0.5f, 0.125f)]
	public void EaseCurvesRunFromFromToTo(EaseType easing, float half, float quarter)
	{
		// The fourth argument is the duration, so 0.5 and 1 are a quarter and a half of the run.
		// For QuadOut, a quarter gives 1 - 0.75² = 0.4375, and QuadInOut gives 2 × 0.25² = 0.125.
		Assert.Equal(10, Easing.changeValue(10, 20, 0, 2, easing));
		Assert.Equal(10 + 10 * quarter, Easing.changeValue(10, 20, 0.5f, 2, easing), 0.001f);
		Assert.Equal(10 + 10 * half, Easing.changeValue(10, 20, 1, 2, easing), 0.001f);
		Assert.Equal(20, Easing.changeValue(10, 20, 2, 2, easing));
	}
}
