// Stand-in for the Unity engine (Unity is not rebuilt): the members that the game's scripts call, with
// the Unity rules they rely on, and Engine, the host's call that advances one frame of the one static scene.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		internal bool destroyed;

		/// <summary>
		/// Destruction shows only through this conversion: here == null stays false for a destroyed
		/// object, unlike Unity, where it is true.
		/// </summary>
		public static implicit operator bool(Object o) { return o != null && !o.destroyed; }

		/// <summary>
		/// Destruction is immediate and sends no OnDestroy here; Unity defers it to the end of the
		/// frame and sends OnDestroy.
		/// </summary>
		public static void Destroy(Object obj)
		{
			if (!obj) return;
			var go = obj as GameObject;
			if (go != null)
			{
				foreach (var child in go.transform.children.ToArray()) Destroy(child.gameObject);
				go.transform.parent = null;
				foreach (var c in go.components.ToArray()) Destroy(c);
				GameObject.all.Remove(go);
			}
			var b = obj as MonoBehaviour;
			if (b != null && b.live) b.Send("OnDisable");
			var comp = obj as Component;
			if (comp != null) comp.gameObject.components.Remove(comp);
			obj.destroyed = true;
		}

		public static Object FindObjectOfType(Type type)
		{
			return GameObject.all.ToArray().Where(g => g.activeInHierarchy).SelectMany(g => g.components.ToArray()).FirstOrDefault(type.IsInstanceOfType);
		}
	}

	public class GameObject : Object
	{
		internal static readonly List<GameObject> all = new List<GameObject>();
		internal readonly List<Component> components = new List<Component>();
		public string name;
		public Transform transform;
		public bool activeSelf { get; private set; }

		public GameObject(string name)
		{
			this.name = name;
			activeSelf = true;
			AddComponent<Transform>();
			all.Add(this);
		}

		public bool activeInHierarchy { get { return activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }

		public static GameObject Find(string name)
		{
			return all.ToArray().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
		}

		public T GetComponent<T>() { return components.OfType<T>().FirstOrDefault(); }

		public T[] GetComponents<T>() { return components.OfType<T>().ToArray(); }

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(Type type)
		{
			foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
				if (!components.Any(r.type.IsInstanceOfType)) AddComponent(r.type);
			var c = (Component)Activator.CreateInstance(type);
			c.gameObject = this;
			// As Unity's serializer does, public fields left null get an empty array or a new instance.
			foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public))
			{
				var t = f.FieldType;
				if (f.GetValue(c) != null) continue;
				if (t.IsArray) f.SetValue(c, Array.CreateInstance(t.GetElementType(), 0));
				else if (t.IsDefined(typeof(SerializableAttribute), false) && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null) f.SetValue(c, Activator.CreateInstance(t));
			}
			var tr = c as Transform;
			if (tr != null && transform != null)
			{
				tr.localScale = transform.localScale;
				tr.parent = transform.parent;
				foreach (var child in transform.children.ToArray()) child.parent = tr;
				transform.parent = null;
				components.Remove(transform);
			}
			if (tr != null) transform = tr;
			components.Add(c);
			var b = c as MonoBehaviour;
			if (b != null && activeInHierarchy) b.Wake();
			return c;
		}

		public void SetActive(bool value)
		{
			if (value == activeSelf) return;
			bool was = activeInHierarchy;
			activeSelf = value;
			if (was != activeInHierarchy) Propagate(value);
		}

		void Propagate(bool on)
		{
			foreach (var b in components.OfType<MonoBehaviour>().ToArray())
			{
				if (on) b.Wake();
				else if (b.enabled) b.Send("OnDisable");
			}
			foreach (var child in transform.children.ToArray())
				if (child.gameObject.activeSelf) child.gameObject.Propagate(on);
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform { get { return gameObject.transform; } }
		public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
	}

	public class Transform : Component
	{
		internal readonly List<Transform> children = new List<Transform>();
		Transform parent_;
		public Vector3 localScale = Vector3.one;

		public Transform parent
		{
			get { return parent_; }
			set
			{
				if (parent_ != null) parent_.children.Remove(this);
				parent_ = value;
				if (value != null) value.children.Add(this);
			}
		}
	}

	public class RectTransform : Transform
	{
		public Vector2 anchoredPosition;
	}

	public class Behaviour : Component
	{
		/// <summary>
		/// Setting enabled sends no OnEnable or OnDisable here, unlike Unity.
		/// </summary>
		public bool enabled = true;
	}

	public class MonoBehaviour : Behaviour
	{
		class Routine
		{
			public string name;
			public IEnumerator steps;
			public float until;
			public int frame;
		}

		bool awake;
		internal bool started;
		readonly List<KeyValuePair<float, string>> invokes = new List<KeyValuePair<float, string>>();
		readonly List<Routine> routines = new List<Routine>();

		internal bool live { get { return !destroyed && enabled && gameObject.activeInHierarchy; } }

		public static void print(object message) { Console.WriteLine(message); }

		public void Invoke(string methodName, float time)
		{
			invokes.Add(new KeyValuePair<float, string>(Time.time + time, methodName));
		}

		public bool IsInvoking(string methodName) { return invokes.Any(i => i.Value == methodName); }

		public void StartCoroutine(string methodName)
		{
			var r = new Routine { name = methodName, steps = (IEnumerator)Message(methodName).Invoke(this, null) };
			routines.Add(r);
			Step(r);
		}

		public void StopCoroutine(string methodName) { routines.RemoveAll(r => r.name == methodName); }

		// `yield return` of anything but WaitForSeconds waits one frame; WaitForSeconds waits on scaled time.
		void Step(Routine r)
		{
			if (!r.steps.MoveNext())
			{
				routines.Remove(r);
				return;
			}
			var wait = r.steps.Current as WaitForSeconds;
			r.until = Time.time + (wait == null ? 0 : wait.seconds);
			r.frame = Time.frameCount;
		}

		internal void Wake()
		{
			if (!awake)
			{
				awake = true;
				Send("Awake");
			}
			if (enabled) Send("OnEnable");
		}

		internal void Tick()
		{
			foreach (var i in invokes.Where(i => i.Key <= Time.time).OrderBy(i => i.Key).ToList())
			{
				invokes.Remove(i);
				if (!destroyed) Send(i.Value);
			}
			foreach (var r in routines.ToArray())
			{
				if (destroyed || r.frame >= Time.frameCount || r.until > Time.time || !routines.Contains(r)) continue;
				try { Step(r); }
				catch (Exception e)
				{
					routines.Remove(r);
					Debug.Log(e);
				}
			}
		}

		// Calls a message by name, private ones too, and logs what it throws as Unity does.
		internal void Send(string message)
		{
			var m = Message(message);
			if (m == null) return;
			try { m.Invoke(this, null); }
			catch (TargetInvocationException e) { Debug.Log(e.InnerException); }
		}

		MethodInfo Message(string name)
		{
			for (var t = GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
			{
				var m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				if (m != null) return m;
			}
			return null;
		}
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
	public sealed class RequireComponent : Attribute
	{
		public Type type;
		public RequireComponent(Type type) { this.type = type; }
	}

	public class WaitForSeconds
	{
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	/// <summary>The host's part: each call runs one frame that lasts the given seconds of unscaled time.</summary>
	public static class Engine
	{
		public static void Frame(float seconds)
		{
			Time.frameCount++;
			Time.unscaledDeltaTime = seconds;
			Time.deltaTime = seconds * Time.timeScale;
			Time.time += Time.deltaTime;
			var live = GameObject.all.ToArray().SelectMany(g => g.components.OfType<MonoBehaviour>()).Where(b => b.live).ToArray();
			foreach (var b in live.Where(b => !b.started))
			{
				b.started = true;
				b.Send("Start");
			}
			foreach (var b in live)
				if (b.live) b.Send("Update");
			// Every behaviour ticks, so coroutines of inactive objects keep running here; Unity
			// stops them when the object is deactivated.
			foreach (var b in GameObject.all.ToArray().SelectMany(g => g.components.OfType<MonoBehaviour>()).ToArray())
				b.Tick();
		}

		/// <summary>Destroys the whole scene and sets time back, for a new one.</summary>
		public static void Reset()
		{
			foreach (var g in GameObject.all.ToArray()) Object.Destroy(g);
			Time.timeScale = 1;
			Time.time = 0;
		}
	}

	public static class Time
	{
		public static float timeScale = 1;
		public static float deltaTime { get; internal set; }
		public static float unscaledDeltaTime { get; internal set; }
		public static float time { get; internal set; }
		public static int frameCount { get; internal set; }
	}

	public static class Debug
	{
		public static void Log(object message) { Console.WriteLine(message); }
		public static void LogFormat(string format, params object[] args) { Console.WriteLine(format, args); }
	}

	public struct Vector2
	{
		public float x, y;
		public Vector2(float x, float y) { this.x = x; this.y = y; }
		public float magnitude { get { return (float)Math.Sqrt(x * x + y * y); } }
		public static Vector2 operator -(Vector2 a, Vector2 b) { return new Vector2(a.x - b.x, a.y - b.y); }
		public static implicit operator Vector2(Vector3 v) { return new Vector2(v.x, v.y); }
		public override string ToString() { return string.Format("({0:F1}, {1:F1})", x, y); }
	}

	public struct Vector3
	{
		public float x, y, z;
		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
		public static Vector3 one { get { return new Vector3(1, 1, 1); } }
		public override string ToString() { return string.Format("({0:F2}, {1:F2}, {2:F2})", x, y, z); }
	}

	public struct Color
	{
		public float r, g, b, a;
		public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
		public static Color white { get { return new Color(1, 1, 1, 1); } }
		public override string ToString() { return string.Format("RGBA({0:F2}, {1:F2}, {2:F2}, {3:F2})", r, g, b, a); }
	}

	public static class Random
	{
		/// <summary>An int from min up to max, max left out.</summary>
		public static int Range(int min, int max) { return System.Random.Shared.Next(min, max); }
	}

	public static class PlayerPrefs
	{
		/// <summary>
		/// Values live only in memory for this process, unlike Unity, which keeps them across runs.
		/// </summary>
		static readonly Dictionary<string, string> values = new Dictionary<string, string>();
		public static bool HasKey(string key) { return values.ContainsKey(key); }
		public static string GetString(string key) { return values.TryGetValue(key, out var value) ? value : ""; }
		public static void SetString(string key, string value) { values[key] = value; }
	}

	/// <summary>The finger, or mouse button 0, and where it is; the host sets both.</summary>
	public static class Input
	{
		public static Vector3 mousePosition;
		public static bool fingerDown;
		/// <summary>
		/// The button number is ignored and every button reads the one finger, unlike Unity.
		/// </summary>
		public static bool GetMouseButton(int button) { return fingerDown; }
	}

	public class SpriteRenderer : Component
	{
		public Color color = Color.white;
	}

	public class CanvasGroup : Component
	{
		public float alpha = 1;
	}

	public class Texture2D : Object
	{
		byte[] pixels;
		public int width { get; private set; }
		public int height { get; private set; }

		public Texture2D(int width, int height)
		{
			this.width = width;
			this.height = height;
			pixels = new byte[width * height * 4];
		}

		public byte[] EncodeToJPG()
		{
			var stream = new MemoryStream();
			new StbImageWriteSharp.ImageWriter().WriteJpg(pixels, width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream, 75);
			return stream.ToArray();
		}

		public bool LoadImage(byte[] data)
		{
			var image = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
			width = image.Width;
			height = image.Height;
			pixels = image.Data;
			return true;
		}
	}

	public static class Social
	{
		public static SocialPlatforms.ILocalUser localUser;
	}
}

namespace UnityEngine.SocialPlatforms
{
	public interface ILocalUser
	{
	}
}

namespace UnityEngine.Events
{
	public delegate void UnityAction();

	[Serializable]
	public class UnityEvent
	{
		UnityAction calls;
		public void AddListener(UnityAction call) { calls += call; }
		public void RemoveAllListeners() { calls = null; }
		public void Invoke() { if (calls != null) calls(); }
	}
}

namespace UnityEngine.UI
{
	public class Graphic : Behaviour
	{
		public Color color = Color.white;
	}

	public class Text : Graphic
	{
		public string text;
	}

	public class Image : Graphic
	{
	}
}
