// The host's part that Unity plays for the game's scripts: builds the scene in code, signs the player in
// through the stand-ins, runs frames at about 60 a second and hands each typed line to the scene.
// Settings: the player's Google Play Games id and email, as arguments or GPGID and PLAYER_EMAIL.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using GooglePlayGames.BasicApi;
using UnityEngine;
using UnityEngine.UI;

static class Program
{
	static readonly Dictionary<string, GameObject> objects = new Dictionary<string, GameObject>();
	static readonly Queue<Action> frames = new Queue<Action>();

	static GameObject Make(string name, GameObject parent = null)
	{
		var go = new GameObject(name);
		// Each object starts inactive, so no Awake or OnEnable runs until the loop below activates
		// it, after its fields are wired.
		go.SetActive(false);
		if (parent != null) go.transform.parent = parent.transform;
		// A repeated name replaces the earlier entry, so only the last object of a name can be
		// reached by commands.
		return objects[name] = go;
	}

	static string Setting(string[] args, int index, string name, string fallback)
	{
		// An argument wins over the environment variable; the fallback is used only when both are
		// absent.
		return args.Length > index ? args[index] : Environment.GetEnvironmentVariable(name) ?? fallback;
	}

	static void Main(string[] args)
	{
		PlayerPrefs.SetString("GPGID", Setting(args, 0, "GPGID", "local-player"));
		Social.localUser = new PlayGamesLocalUser { Email = Setting(args, 1, "PLAYER_EMAIL", "local.player@example.com") };

		Make("PlayerTurn").AddComponent<Text>().text = "Your turn";
		var tutorial = Make("Tutorial");
		tutorial.AddComponent<SwipeManager>();
		var lesson = tutorial.AddComponent<Tutorial>();
		// Hint's own flag is turned on below, but it stays inactive in the hierarchy while its
		// parent Panel is off.
		lesson._text = Make("Hint", Make("Panel")).AddComponent<Text>();
		lesson.pointingArrow = Make("Arrow");
		lesson.pressingFinger = Make("Finger");
		lesson.aimingAnim = Make("Aim");
		lesson.TutorialTarget = Make("Target");
		lesson.blinkingArrows = Make("Blink");
		lesson.controls = Make("Controls").AddComponent<TouchControls>();
		var fader = Make("Fader");
		fader.AddComponent<Image>();
		lesson.screen = fader.AddComponent<ScreenFader>();
		var typer = Make("Typer");
		typer.AddComponent<AutoType>()._text = typer.AddComponent<Text>();
		var fade = Make("Fade");
		fade.AddComponent<Image>();
		var alpha = fade.AddComponent<TransitionAlpha>();
		alpha.oneTime = false;
		alpha.runOnStart = false;
		var slide = Make("Slide").AddComponent<TransitionMove>();
		slide.to = new Vector2(300, 0);
		slide.oneTime = false;
		slide.runOnStart = false;
		var grow = Make("Grow");
		grow.AddComponent<RectTransform>();
		var scale = grow.AddComponent<TransitionScale>();
		scale.from = Vector3.one;
		scale.to = new Vector3(1.5f, 1.5f, 1);
		scale.oneTime = false;
		scale.type = TweenType.PingPong;
		var backend = Make("Backend");
		backend.AddComponent<GameManager>();
		backend.AddComponent<MenuManager>();
		backend.AddComponent<TheGameManager>();
		backend.AddComponent<FacebookManager>();
		backend.AddComponent<BackendHandler>().DefaultPhoto = new Texture2D(64, 64);
		// Panel, Arrow, Finger, Aim and Blink stay off; everything else is switched on here.
		foreach (var go in objects.Values)
			if (!new[] { "Panel", "Arrow", "Finger", "Aim", "Blink" }.Contains(go.name)) go.SetActive(true);

		Console.WriteLine("Objects: " + string.Join(" ", objects.Keys));
		Console.WriteLine("Type: swipe DIRECTION | tap | hold | NAME.Method [args] | wait SECONDS | show NAME");
		var lines = new BlockingCollection<string>();
		// Reading on a background thread keeps frames running while nothing is typed;
		// CompleteAdding at end of input lets the loop end once queued frames are done.
		new Thread(() =>
		{
			string read;
			while ((read = Console.ReadLine()) != null) lines.Add(read);
			lines.CompleteAdding();
		}) { IsBackground = true }.Start();

		string line;
		while (frames.Count > 0 || !lines.IsCompleted)
		{
			// Queued frames go before the next line, so all of a command's frames run before the
			// next command is taken; every pass still runs one frame.
			if (frames.Count > 0) frames.Dequeue()();
			else if (lines.TryTake(out line))
			{
				try { Do(line.Trim()); }
				catch (Exception e) { Console.WriteLine((e.InnerException ?? e).Message); }
			}
			// Game time always advances 1/60 s per frame, whatever time really passed.
			Engine.Frame(1 / 60f);
			Thread.Sleep(16);
		}
	}

	/// <summary>The finger's state for the next frames.</summary>
	static void Finger(bool down, float x, float y, int count = 1)
	{
		// Each entry sets the finger for one frame; hold keeps it down 60 frames, one second of
		// game time.
		for (int i = 0; i < count; i++) frames.Enqueue(() => { Input.fingerDown = down; Input.mousePosition = new Vector3(x, y, 0); });
	}

	static void Do(string line)
	{
		var words = line.Split(new[] { ' ' }, 2);
		string rest = words.Length > 1 ? words[1] : "", direction = rest.ToLower();
		switch (words[0])
		{
			case "":
				break;
			case "tap":
			case "hold":
				Finger(true, 500, 500, words[0] == "tap" ? 1 : 60);
				Finger(false, 500, 500);
				break;
			case "swipe":
				// "swipe up left" gives dx = -200, dy = 200: down at (500, 500), moved to (400,
				// 600), released at (300, 700).
				float dx = direction.Contains("right") ? 200 : direction.Contains("left") ? -200 : 0;
				float dy = direction.Contains("up") ? 200 : direction.Contains("down") ? -200 : 0;
				Finger(true, 500, 500);
				Finger(true, 500 + dx / 2, 500 + dy / 2);
				Finger(false, 500 + dx, 500 + dy);
				break;
			case "wait":
				// "wait 0.5" queues 30 empty frames; zero or a negative number queues none.
				for (int i = (int)(float.Parse(rest) * 60); i > 0; i--) frames.Enqueue(() => { });
				break;
			case "show":
				var go = objects[rest];
				Console.WriteLine(go.name + (go.activeSelf ? " (active)" : " (inactive)"));
				foreach (var c in go.GetComponents<Component>())
					Console.WriteLine("  " + c.GetType().Name + string.Concat(Members(c).Select(m => "\n    " + m)));
				break;
			default:
				Call(words[0], rest);
				break;
		}
	}

	/// <summary>A button wired to a public method: NAME.Method and its arguments, the last one taking the rest of the line.</summary>
	static void Call(string target, string rest)
	{
		var dot = target.IndexOf('.');
		// Without a dot, the object name is empty and the whole word is the method name.
		var go = objects[target.Substring(0, Math.Max(dot, 0))];
		int count = rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Length;
		// Among methods of that name, the one whose parameter count is closest to the word count
		// wins; ties go to the first found, and no match makes First throw.
		var call = go.GetComponents<Component>().SelectMany(c => c.GetType().GetMethods().Where(m => m.Name == target.Substring(dot + 1)).Select(m => new { c, m }))
			.OrderBy(x => Math.Abs(x.m.GetParameters().Length - count)).First();
		var parameters = call.m.GetParameters();
		// At most one piece per parameter, so the last takes the rest: two parameters and "a b c"
		// give "a" and "b c".
		var words = parameters.Length == 0 || count == 0 ? new string[0] : rest.Split(new[] { ' ' }, parameters.Length);
		// Parameters without a word take their default value.
		call.m.Invoke(call.m.IsStatic ? null : call.c, parameters.Select((p, i) => i < words.Length ? Convert.ChangeType(words[i], p.ParameterType) : p.DefaultValue).ToArray());
	}

	static IEnumerable<string> Members(object value)
	{
		foreach (var m in value.GetType().GetMembers(BindingFlags.Public | BindingFlags.Instance))
		{
			var f = m as FieldInfo;
			var p = m as PropertyInfo;
			// Skips Component's own members, methods and indexed properties.
			if (m.DeclaringType == typeof(Component) || f == null && (p == null || p.GetIndexParameters().Length > 0)) continue;
			yield return m.Name + " = " + Format(f != null ? f.GetValue(value) : p.GetValue(value));
		}
	}

	static string Format(object value)
	{
		if (value == null) return "null";
		if (value is string || value is ValueType) return value.ToString();
		if (value is GameObject) return ((GameObject)value).name;
		if (value is Component) return ((Component)value).gameObject.name + "." + value.GetType().Name;
		var list = value as IEnumerable;
		if (list == null) return "{ " + string.Join(", ", Members(value)) + " }";
		var items = list.Cast<object>().ToList();
		// Lists of strings or value types print on one line; other items go one per line.
		if (items.All(i => i is string || i is ValueType)) return "[" + string.Join(", ", items) + "]";
		return string.Concat(items.Select(i => "\n      " + Format(i)));
	}
}
