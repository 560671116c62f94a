// Stand-in for the Unity engine's immediate-mode GUI (UnityEngine.GUI, GUIStyle, GUISkin, GUIContent): every draw
// of a frame is recorded with its screen rect, text and texture name; buttons and text fields answer the pointer
// and the typed text that the host feeds in.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
	public enum ImagePosition { ImageLeft, ImageAbove, ImageOnly, TextOnly }

	public class Font : Object { public int fontSize = 14; }

	public class GUIContent
	{
		public string text = "";
		public Texture image;
		public GUIContent() { }
		public GUIContent(string text) { this.text = text; }
		public GUIContent(Texture image) { this.image = image; }
		public GUIContent(string text, Texture image) { this.text = text; this.image = image; }
	}

	public class GUIStyleState
	{
		public Texture2D background;
		public Color textColor = Color.white;
	}

	public class GUIStyle
	{
		public GUIStyleState normal = new GUIStyleState(), active = new GUIStyleState();
		public RectOffset padding = new RectOffset();
		public TextAnchor alignment;
		public ImagePosition imagePosition;
		public bool wordWrap;
		public Font font;
		public GUIStyle() { }
		public GUIStyle(GUIStyle o)
		{
			alignment = o.alignment; imagePosition = o.imagePosition; wordWrap = o.wordWrap; font = o.font;
			normal = new GUIStyleState { background = o.normal.background, textColor = o.normal.textColor };
			active = new GUIStyleState { background = o.active.background, textColor = o.active.textColor };
			padding = new RectOffset(o.padding.left, o.padding.right, o.padding.top, o.padding.bottom);
		}
		float CharWidth { get { return (font != null ? font.fontSize : 14) * 0.6f; } }
		float CharHeight { get { return (font != null ? font.fontSize : 14) * 1.25f; } }
		/// <summary>An approximate monospace measure.</summary>
		public Vector2 CalcSize(GUIContent c)
		{
			string[] lines = (c.text ?? "").Split('\n');
			float w = lines.Max(l => l.Length) * CharWidth + padding.horizontal, h = lines.Length * CharHeight + padding.vertical;
			if (c.image != null) { w += c.image.width; h = Math.Max(h, c.image.height); }
			return new Vector2(w, h);
		}
		public float CalcHeight(GUIContent c, float width)
		{
			if (!wordWrap) return CalcSize(c).y;
			int perLine = Math.Max(1, (int)((width - padding.horizontal) / CharWidth));
			int lines = (c.text ?? "").Split('\n').Sum(l => Math.Max(1, (l.Length + perLine - 1) / perLine));
			return lines * CharHeight + padding.vertical;
		}
	}

	public class GUISettings
	{
		public Color cursorColor = Color.white;
	}

	public class GUISkin : Object
	{
		public Font font;
		public GUIStyle box = new GUIStyle(), button = new GUIStyle { alignment = TextAnchor.MiddleCenter }, label = new GUIStyle { wordWrap = true };
		public GUIStyle textField = new GUIStyle(), textArea = new GUIStyle { wordWrap = true };
		public GUIStyle[] customStyles = Enumerable.Range(0, 16).Select(i => new GUIStyle()).ToArray();
		public GUISettings settings = new GUISettings();
	}

	public static class GUIUtility
	{
		public static void RotateAroundPivot(float angle, Vector2 pivot)
		{
			GUI.matrix = Matrix4x4.TRS(pivot, Quaternion.identity, Vector3.one) * Matrix4x4.TRS(Vector3.zero, Quaternion.Euler(0, 0, angle), Vector3.one)
				* Matrix4x4.TRS(-pivot, Quaternion.identity, Vector3.one) * GUI.matrix;
		}
	}

	/// <summary>One item drawn by OnGUI, in screen GUI space (y down).</summary>
	public class DrawnItem
	{
		public string kind, text, texture;
		public Rect rect;
		public override string ToString()
		{
			return string.Format("{0,-8} {1},{2}  {3}x{4}  \"{5}\"{6}", kind, (int)rect.x, (int)rect.y, (int)rect.width, (int)rect.height,
				(text ?? "").Replace("\n", "\\n"), texture == null ? "" : "  [" + texture + "]");
		}
	}

	public delegate void WindowFunction(int id);

	public static class GUI
	{
		public static Color color = Color.white;
		public static bool enabled = true, changed;
		public static int depth;
		public static Matrix4x4 matrix = Matrix4x4.identity;
		static GUISkin skin_, defaultSkin = new GUISkin();
		public static GUISkin skin { get { return skin_ ?? defaultSkin; } set { skin_ = value; } }

		/// <summary>The items of the frame being drawn, and of the last whole frame.</summary>
		public static List<DrawnItem> Drawn = new List<DrawnItem>(), LastFrame = new List<DrawnItem>();
		static readonly Stack<Vector2> offsets = new Stack<Vector2>();
		static Vector2 offset;
		static string focusKey, typed = "";
		static int backspaces, controlIndex;

		/// <summary>Text typed by the host: it goes to the focused field, or to an open device keyboard.</summary>
		public static void Type(string s) { if (iPhoneKeyboard.visible) iPhoneKeyboard.Type(s); else typed += s; }
		public static void Backspace() { if (iPhoneKeyboard.visible) { var k = iPhoneKeyboard.Current; if (k.text.Length > 0) k.text = k.text.Substring(0, k.text.Length - 1); } else backspaces++; }

		internal static void Reset() { Drawn.Clear(); LastFrame.Clear(); focusKey = null; typed = ""; backspaces = 0; skin_ = null; color = Color.white; enabled = true; matrix = Matrix4x4.identity; iPhoneKeyboard.Current = null; }
		internal static void BeginFrame() { Drawn = new List<DrawnItem>(); offsets.Clear(); offset = Vector2.zero; controlIndex = 0; releaseUsed = false; }
		internal static void EndFrame() { LastFrame = Drawn; matrix = Matrix4x4.identity; }

		static Rect Screen(Rect r)
		{
			Rect g = new Rect(r.x + offset.x, r.y + offset.y, r.width, r.height);
			Vector3 a = matrix.MultiplyPoint3x4(new Vector3(g.xMin, g.yMin, 0)), b = matrix.MultiplyPoint3x4(new Vector3(g.xMax, g.yMax, 0));
			Vector3 c = matrix.MultiplyPoint3x4(new Vector3(g.xMin, g.yMax, 0)), d = matrix.MultiplyPoint3x4(new Vector3(g.xMax, g.yMin, 0));
			float x0 = Math.Min(Math.Min(a.x, b.x), Math.Min(c.x, d.x)), y0 = Math.Min(Math.Min(a.y, b.y), Math.Min(c.y, d.y));
			float x1 = Math.Max(Math.Max(a.x, b.x), Math.Max(c.x, d.x)), y1 = Math.Max(Math.Max(a.y, b.y), Math.Max(c.y, d.y));
			return new Rect(x0, y0, x1 - x0, y1 - y0);
		}

		static Rect Record(string kind, Rect r, string text, Texture tex)
		{
			Rect s = Screen(r);
			Drawn.Add(new DrawnItem { kind = kind, rect = s, text = text, texture = tex == null ? null : tex.name });
			return s;
		}

		static Vector2 Pointer { get { return new Vector2(Input.pointerPosition.x, UnityEngine.Screen.height - Input.pointerPosition.y); } }
		static Vector2 PressStart { get { return new Vector2(Input.pressStart.x, UnityEngine.Screen.height - Input.pressStart.y); } }
		// As in Unity, a button fires for a press that began on it, and the release is used up by the first one (in drawing order).
		static bool releaseUsed;
		static bool Released(Rect s)
		{
			if (releaseUsed || !enabled || Input.touchCount == 0 || Input.GetTouch(0).phase != TouchPhase.Ended || !s.Contains(Pointer) || !s.Contains(PressStart)) return false;
			return releaseUsed = true;
		}
		static bool Held(Rect s) { return enabled && Input.touchCount > 0 && s.Contains(Pointer) && s.Contains(PressStart); }

		// ---- drawing ----
		public static void Label(Rect r, string text) { Record("label", r, text, null); }
		public static void Label(Rect r, string text, GUIStyle style) { Record("label", r, text, null); }
		public static void Label(Rect r, Texture image) { Record("label", r, "", image); }
		public static void Label(Rect r, Texture image, GUIStyle style) { Record("label", r, "", image); }
		public static void Label(Rect r, GUIContent c) { Record("label", r, c.text, c.image); }
		public static void Label(Rect r, GUIContent c, GUIStyle style) { Record("label", r, c.text, c.image); }
		public static void Box(Rect r, string text) { Record("box", r, text, null); }
		public static void Box(Rect r, string text, GUIStyle style) { Record("box", r, text, style == null || style.normal.background == null ? null : style.normal.background); }
		public static void Box(Rect r, Texture image) { Record("box", r, "", image); }
		public static void Box(Rect r, Texture image, GUIStyle style) { Record("box", r, "", image); }
		public static void Box(Rect r, GUIContent c) { Record("box", r, c.text, c.image); }
		public static void Box(Rect r, GUIContent c, GUIStyle style) { Record("box", r, c.text, c.image); }
		public static void DrawTexture(Rect r, Texture image) { Record("texture", r, "", image); }

		// ---- buttons ----
		public static bool Button(Rect r, string text) { return Released(Record("button", r, text, null)); }
		public static bool Button(Rect r, string text, GUIStyle style) { return Released(Record("button", r, text, style == null ? null : style.normal.background)); }
		public static bool Button(Rect r, Texture image) { return Released(Record("button", r, "", image)); }
		public static bool Button(Rect r, Texture image, GUIStyle style) { return Released(Record("button", r, "", image)); }
		public static bool Button(Rect r, GUIContent c) { return Released(Record("button", r, c.text, c.image)); }
		public static bool Button(Rect r, GUIContent c, GUIStyle style) { return Released(Record("button", r, c.text, c.image)); }
		public static bool RepeatButton(Rect r, string text) { return Held(Record("button", r, text, null)); }
		public static bool RepeatButton(Rect r, string text, GUIStyle style) { return Held(Record("button", r, text, null)); }
		public static bool RepeatButton(Rect r, Texture image) { return Held(Record("button", r, "", image)); }
		public static bool RepeatButton(Rect r, Texture image, GUIStyle style) { return Held(Record("button", r, "", image)); }
		public static bool RepeatButton(Rect r, GUIContent c) { return Held(Record("button", r, c.text, c.image)); }
		public static bool RepeatButton(Rect r, GUIContent c, GUIStyle style) { return Held(Record("button", r, c.text, c.image)); }

		// ---- text fields ----
		static string Edit(string kind, Rect r, string text, int maxLength, string shown)
		{
			text = text ?? "";
			string key = kind + ":" + (controlIndex++);
			Rect s = Screen(r);
			if (enabled && Input.touchCount > 0 && Input.GetTouch(0).phase == TouchPhase.Began) { if (s.Contains(Pointer)) focusKey = key; else if (focusKey == key) focusKey = null; }
			if (focusKey == key && (typed.Length > 0 || backspaces > 0))
			{
				string before = text;
				if (backspaces > 0) text = text.Substring(0, Math.Max(0, text.Length - backspaces));
				text += typed;
				if (maxLength > 0 && text.Length > maxLength) text = text.Substring(0, maxLength);
				typed = ""; backspaces = 0;
				if (text != before) changed = true;
			}
			Drawn.Add(new DrawnItem { kind = kind, rect = s, text = shown ?? text });
			if (focusKey == key) Drawn[Drawn.Count - 1].kind += "*";
			return text;
		}
		public static string TextField(Rect r, string text) { return Edit("field", r, text, -1, null); }
		public static string TextField(Rect r, string text, int maxLength) { return Edit("field", r, text, maxLength, null); }
		public static string TextField(Rect r, string text, GUIStyle style) { return Edit("field", r, text, -1, null); }
		public static string TextField(Rect r, string text, int maxLength, GUIStyle style) { return Edit("field", r, text, maxLength, null); }
		public static string TextArea(Rect r, string text) { return Edit("area", r, text, -1, null); }
		public static string TextArea(Rect r, string text, int maxLength) { return Edit("area", r, text, maxLength, null); }
		public static string TextArea(Rect r, string text, GUIStyle style) { return Edit("area", r, text, -1, null); }
		public static string TextArea(Rect r, string text, int maxLength, GUIStyle style) { return Edit("area", r, text, maxLength, null); }
		public static string PasswordField(Rect r, string password, char mask) { return PasswordField(r, password, mask, -1); }
		public static string PasswordField(Rect r, string password, char mask, int maxLength)
		{
			string result = Edit("password", r, password, maxLength, null);
			Drawn[Drawn.Count - 1].text = new string(mask, result.Length);
			return result;
		}
		public static string PasswordField(Rect r, string password, char mask, GUIStyle style) { return PasswordField(r, password, mask, -1); }
		public static string PasswordField(Rect r, string password, char mask, int maxLength, GUIStyle style) { return PasswordField(r, password, mask, maxLength); }

		// ---- groups, scroll views, windows ----
		public static void BeginGroup(Rect r) { Push(new Vector2(r.x, r.y)); }
		public static void BeginGroup(Rect r, GUIStyle style) { BeginGroup(r); }
		public static void BeginGroup(Rect r, string text) { Record("box", r, text, null); BeginGroup(r); }
		public static void BeginGroup(Rect r, string text, GUIStyle style) { BeginGroup(r, text); }
		public static void BeginGroup(Rect r, Texture image) { Record("box", r, "", image); BeginGroup(r); }
		public static void EndGroup() { Pop(); }
		// As Unity's scrollbars do, the position is kept within the content (0 when the content fits).
		public static Vector2 BeginScrollView(Rect position, Vector2 scroll, Rect view)
		{
			scroll = new Vector2(Mathf.Clamp(scroll.x, 0, Mathf.Max(0, view.width - position.width)), Mathf.Clamp(scroll.y, 0, Mathf.Max(0, view.height - position.height)));
			Push(new Vector2(position.x - scroll.x, position.y - scroll.y));
			return scroll;
		}
		public static Vector2 BeginScrollView(Rect position, Vector2 scroll, Rect view, bool h, bool v) { return BeginScrollView(position, scroll, view); }
		public static Vector2 BeginScrollView(Rect position, Vector2 scroll, Rect view, GUIStyle hs, GUIStyle vs) { return BeginScrollView(position, scroll, view); }
		public static void EndScrollView() { Pop(); }
		public static void EndScrollView(bool handleScrollWheel) { Pop(); }
		static void Push(Vector2 by) { offsets.Push(offset); offset += by; }
		static void Pop() { if (offsets.Count > 0) offset = offsets.Pop(); }
		public static Rect Window(int id, Rect r, WindowFunction func, string text)
		{
			Record("window", r, text, null);
			BeginGroup(r);
			try { func(id); } finally { EndGroup(); }
			return r;
		}
		public static Rect Window(int id, Rect r, WindowFunction func, string text, GUIStyle style) { return Window(id, r, func, text); }
	}
}
