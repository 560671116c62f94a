// Stand-in for the Unity engine's static services (UnityEngine): Application, Screen, Time, Input, Debug,
// PlayerPrefs, Physics, QualitySettings and the legacy iPhone settings and keyboard.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }
	public enum ScreenOrientation { Unknown = 0, Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5, Landscape = 3 }
	public enum DeviceOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, FaceUp, FaceDown }
	public enum iPhoneGeneration { Unknown, iPhone, iPhone3G, iPhone3GS, iPodTouch1Gen, iPodTouch2Gen, iPodTouch3Gen, iPad1Gen, iPhone4, iPodTouch4Gen, iPad2Gen }
	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
	public enum KeyCode { None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, Delete = 127, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, Home = 278, Menu = 319 }

	public static class Application
	{
		public static RuntimePlatform platform = RuntimePlatform.LinuxPlayer;
		public static string loadedLevelName = "";
		public static string persistentDataPath = Path.Combine(Path.GetTempPath(), "unity-player-data");
		public static bool quitRequested;
		public static readonly List<string> OpenedURLs = new List<string>();
		public static void LoadLevel(string name) { Engine.pendingScene = name; }
		/// <summary>
		/// Only sets a flag for the host to read; Unity's Quit closes the player.
		/// </summary>
		public static void Quit() { quitRequested = true; }
		/// <summary>
		/// Unity opens the address in the system browser; this stub only appends it to OpenedURLs.
		/// </summary>
		public static void OpenURL(string url) { OpenedURLs.Add(url); }
		/// <summary>There is no renderer: the capture is a blank image of the screen's size.</summary>
		public static void CaptureScreenshot(string file)
		{
			Texture2D t = new Texture2D(Screen.width, Screen.height);
			File.WriteAllBytes(Path.IsPathRooted(file) ? file : Path.Combine(persistentDataPath, file), t.EncodeToPNG());
		}
	}

	public static class Screen
	{
		/// <summary>
		/// These are plain fields with fixed defaults that the host may set, whereas Unity reports
		/// the device's real screen size.
		/// </summary>
		public static int width = 1024, height = 768;
		public static ScreenOrientation orientation = ScreenOrientation.LandscapeLeft;
		public static int sleepTimeout;
	}

	public static class Time
	{
		public const float Step = 1f / 30f;
		public static float time { get; private set; }
		/// <summary>
		/// Every frame lasts exactly Step, a thirtieth of a second, unlike Unity, where deltaTime
		/// is the measured length of the last frame.
		/// </summary>
		public static float deltaTime { get { return Step; } }
		public static int frameCount { get; private set; }
		static float levelStart;
		public static float timeSinceLevelLoad { get { return time - levelStart; } }
		internal static void Advance() { frameCount++; time = frameCount * Step; }
		internal static void LevelLoaded() { levelStart = time; }
		internal static void Reset() { frameCount = 0; time = 0; levelStart = 0; }
	}

	public struct Touch
	{
		public int fingerId;
		public Vector2 position, deltaPosition;
		public float deltaTime;
		public TouchPhase phase;
	}

	public static class Input
	{
		/// <summary>The pointer as the host sets it: down or up, at a screen position (y up). A pinch adds a second finger.</summary>
		public static bool pointerDown, secondDown;
		public static Vector2 pointerPosition, secondPosition;
		static readonly Finger[] fingers = { new Finger(), new Finger() };
		static readonly HashSet<KeyCode> keysUp = new HashSet<KeyCode>(), keysDown = new HashSet<KeyCode>(), queued = new HashSet<KeyCode>();
		public static DeviceOrientation deviceOrientation = DeviceOrientation.LandscapeLeft;

		class Finger
		{
			public bool wasDown, has;
			public Vector2 last, start;
			public Touch touch;
			public void Begin(int id, bool down, Vector2 at)
			{
				has = down || wasDown;
				if (!has) return;
				touch.fingerId = id;
				touch.deltaPosition = wasDown ? at - last : Vector2.zero;
				touch.position = at;
				if (!wasDown) start = at;
				touch.deltaTime = Time.deltaTime;
				touch.phase = !wasDown ? TouchPhase.Began : !down ? TouchPhase.Ended : touch.deltaPosition.sqrMagnitude > 0 ? TouchPhase.Moved : TouchPhase.Stationary;
			}
			public void End(bool down, Vector2 at) { wasDown = down; last = at; }
		}

		/// <summary>A key pressed and released during the next frame.</summary>
		public static void PressKey(KeyCode k) { queued.Add(k); }
		internal static void Reset() { pointerDown = secondDown = false; foreach (Finger f in fingers) f.wasDown = f.has = false; keysUp.Clear(); keysDown.Clear(); queued.Clear(); }

		internal static void BeginFrame()
		{
			fingers[0].Begin(0, pointerDown, pointerPosition);
			fingers[1].Begin(1, secondDown, secondPosition);
			keysDown.Clear(); keysUp.Clear();
			foreach (KeyCode k in queued) { keysDown.Add(k); keysUp.Add(k); }
			queued.Clear();
		}
		internal static void EndFrame() { fingers[0].End(pointerDown, pointerPosition); fingers[1].End(secondDown, secondPosition); }

		/// <summary>Where the pointer went down (screen space): a GUI button fires only for a press that began on it, as in Unity.</summary>
		internal static Vector2 pressStart { get { return fingers[0].start; } }
		static Touch[] Current() { return fingers.Where(f => f.has).Select(f => f.touch).ToArray(); }
		public static int touchCount { get { return Current().Length; } }
		public static Touch GetTouch(int i) { Touch[] t = Current(); if (i < 0 || i >= t.Length) throw new ArgumentException("Index out of bounds."); return t[i]; }
		public static Touch[] touches { get { return Current(); } }
		public static Vector3 mousePosition { get { return pointerPosition; } }
		/// <summary>
		/// Only button 0, the host's pointer, exists here, so other buttons always give false,
		/// unlike Unity.
		/// </summary>
		public static bool GetMouseButton(int b) { return b == 0 && pointerDown; }
		public static bool GetMouseButtonDown(int b) { return b == 0 && fingers[0].has && fingers[0].touch.phase == TouchPhase.Began; }
		public static bool GetMouseButtonUp(int b) { return b == 0 && fingers[0].has && fingers[0].touch.phase == TouchPhase.Ended; }
		public static bool GetKeyUp(KeyCode k) { return keysUp.Contains(k); }
	}

	public static class Debug
	{
		public static bool isDebugBuild = false;
		/// <summary>Where log lines go (standard error unless the host says otherwise).</summary>
		public static Action<string> Output = s => Console.Error.WriteLine(s);
		public static bool Verbose;
		/// <summary>
		/// Nothing is written unless Verbose is set, while Unity always logs; the overload below
		/// drops its context.
		/// </summary>
		public static void Log(object message) { if (Verbose) Output("[log] " + message); }
		public static void Log(object message, Object context) { Log(message); }
		public static void LogWarning(object message) { if (Verbose) Output("[warning] " + message); }
		public static void LogError(object message) { Output("[error] " + message); }
		/// <summary>
		/// Unity pauses the editor here; the stub does nothing.
		/// </summary>
		public static void Break() { }
	}

	public static class PlayerPrefs
	{
		static readonly Dictionary<string, object> values = new Dictionary<string, object>();
		public static string GetString(string key) { return GetString(key, ""); }
		public static string GetString(string key, string def) { object v; return values.TryGetValue(key, out v) && v is string ? (string)v : def; }
		public static void SetString(string key, string value) { values[key] = value; }
		public static int GetInt(string key) { return GetInt(key, 0); }
		public static int GetInt(string key, int def) { object v; return values.TryGetValue(key, out v) && v is int ? (int)v : def; }
		public static void SetInt(string key, int value) { values[key] = value; }
		public static float GetFloat(string key) { return GetFloat(key, 0); }
		public static float GetFloat(string key, float def) { object v; return values.TryGetValue(key, out v) && v is float ? (float)v : def; }
		public static void SetFloat(string key, float value) { values[key] = value; }
		public static bool HasKey(string key) { return values.ContainsKey(key); }
		public static void DeleteKey(string key) { values.Remove(key); }
		public static void DeleteAll() { values.Clear(); }
		/// <summary>
		/// Values live only in this process's dictionary, so Save writes nothing and they are lost
		/// at exit, unlike Unity, which keeps them on disk.
		/// </summary>
		public static void Save() { }
	}

	public struct RaycastHit
	{
		public Vector3 point, normal;
		public float distance;
		public Collider collider;
		public Transform transform { get { return collider == null ? null : collider.transform; } }
	}

	/// <summary>No geometry here: the host names the object under the pointer, and rays hit its collider.</summary>
	public static class Physics
	{
		public const int DefaultRaycastLayers = -5;
		public static GameObject picked;
		static Collider Hit(int mask)
		{
			if (picked == null || !picked.activeInHierarchy) return null;
			Collider c = picked.GetComponent<Collider>();
			return c != null && c.enabled && (mask & (1 << picked.layer)) != 0 ? c : null;
		}
		static RaycastHit Make(Ray ray, Collider c) { Vector3 p = Entry(ray, c); return new RaycastHit { collider = c, point = p, distance = Vector3.Distance(ray.origin, p), normal = -ray.direction }; }
		// Where the ray enters the collider's box (so a point on the floor follows the pointer); its position if the ray passes beside it.
		static Vector3 Entry(Ray ray, Collider c)
		{
			Bounds b = c.bounds;
			float[] o = { ray.origin.x, ray.origin.y, ray.origin.z }, d = { ray.direction.x, ray.direction.y, ray.direction.z };
			float[] lo = { b.min.x, b.min.y, b.min.z }, hi = { b.max.x, b.max.y, b.max.z };
			float near = float.NegativeInfinity, far = float.PositiveInfinity;
			for (int i = 0; i < 3; i++)
			{
				if (Math.Abs(d[i]) < 1e-7f) { if (o[i] < lo[i] || o[i] > hi[i]) return c.transform.position; continue; }
				float t1 = (lo[i] - o[i]) / d[i], t2 = (hi[i] - o[i]) / d[i];
				near = Math.Max(near, Math.Min(t1, t2));
				far = Math.Min(far, Math.Max(t1, t2));
			}
			return near <= far && far >= 0 ? ray.origin + ray.direction * Math.Max(near, 0) : c.transform.position;
		}
		public static bool Raycast(Ray ray, out RaycastHit hit) { return Raycast(ray, out hit, Mathf.Infinity, DefaultRaycastLayers); }
		public static bool Raycast(Ray ray, out RaycastHit hit, float distance) { return Raycast(ray, out hit, distance, DefaultRaycastLayers); }
		/// <summary>
		/// The distance limit and the ray's aim never decide a hit: any ray hits the picked
		/// object's enabled collider when its layer is in the mask. The normal is the reversed ray
		/// direction rather than the surface normal Unity gives.
		/// </summary>
		public static bool Raycast(Ray ray, out RaycastHit hit, float distance, int mask)
		{
			Collider c = Hit(mask);
			hit = c == null ? new RaycastHit() : Make(ray, c);
			return c != null;
		}
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float distance, int mask) { return Raycast(new Ray(origin, direction), out hit, distance, mask); }
		public static bool Raycast(Vector3 origin, Vector3 direction, float distance, int mask) { RaycastHit h; return Raycast(new Ray(origin, direction), out h, distance, mask); }
		public static RaycastHit[] RaycastAll(Ray ray) { return RaycastAll(ray, Mathf.Infinity, DefaultRaycastLayers); }
		public static RaycastHit[] RaycastAll(Ray ray, float distance) { return RaycastAll(ray, distance, DefaultRaycastLayers); }
		public static RaycastHit[] RaycastAll(Ray ray, float distance, int mask)
		{
			Collider c = Hit(mask);
			return c == null ? new RaycastHit[0] : new[] { Make(ray, c) };
		}
		public static Collider[] OverlapSphere(Vector3 position, float radius) { return OverlapSphere(position, radius, DefaultRaycastLayers); }
		public static Collider[] OverlapSphere(Vector3 position, float radius, int mask)
		{
			// Only each collider's transform position is tested against the radius, not the
			// collider's shape as in Unity.
			return Object.FindObjectsOfType(typeof(Collider)).Cast<Collider>()
				.Where(c => c.enabled && (mask & (1 << c.gameObject.layer)) != 0 && Vector3.Distance(c.transform.position, position) <= radius).ToArray();
		}
	}

	public static class QualitySettings { public static int antiAliasing; }
	public static class iPhoneSettings { public static iPhoneGeneration generation = iPhoneGeneration.Unknown; }

	public enum iPhoneKeyboardType { Default, ASCIICapable, NumbersAndPunctuation, URL, NumberPad, PhonePad, NamePhonePad, EmailAddress }

	/// <summary>The device keyboard: receives the host's typed text until Return closes it.</summary>
	public class iPhoneKeyboard
	{
		public string text;
		public bool active, done;
		public static iPhoneKeyboard Current;
		public static iPhoneKeyboard Open(string text, iPhoneKeyboardType type) { return Open(text, type, true, false, false); }
		/// <summary>
		/// The keyboard type and the autocorrection, multiline and secure flags are ignored.
		/// </summary>
		public static iPhoneKeyboard Open(string text, iPhoneKeyboardType type, bool autocorrection, bool multiline, bool secure)
		{
			return Current = new iPhoneKeyboard { text = text ?? "", active = true };
		}
		public static void Type(string s) { if (Current != null && Current.active) Current.text += s; }
		public static void Close() { if (Current != null && Current.active) { Current.active = false; Current.done = true; } }
		public static bool visible { get { return Current != null && Current.active; } }
	}
}
