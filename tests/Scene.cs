using System;
using System.Threading;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>The host's part for the tests: a new scene each test, frames at 60 a second, a finger.</summary>
public abstract class Scene
{
	protected Scene()
	{
		Engine.Reset();
		Input.fingerDown = false;
	}

	protected static GameObject Make(string name = "object")
	{
		var go = new GameObject(name);
		go.SetActive(false);
		return go;
	}

	protected static void Run(float seconds)
	{
		for (int i = (int)Math.Round(seconds * 60); i > 0; i--) Engine.Frame(1 / 60f);
	}

	/// <summary>Runs frames in real time until done holds, for answers from the server.</summary>
	protected static void Until(Func<bool> done, double seconds = 10)
	{
		for (var end = DateTime.Now.AddSeconds(seconds); !done(); Thread.Sleep(5))
		{
			if (DateTime.Now > end) Assert.Fail("timed out");
			Engine.Frame(1 / 60f);
		}
	}

	protected static void Finger(bool down, float x, float y, float seconds = 1 / 60f)
	{
		Input.fingerDown = down;
		Input.mousePosition = new Vector3(x, y, 0);
		Run(seconds);
	}

	protected static void Swipe(float dx, float dy)
	{
		Finger(true, 500, 500);
		Finger(true, 500 + dx / 2, 500 + dy / 2);
		Finger(false, 500 + dx, 500 + dy);
	}
}
