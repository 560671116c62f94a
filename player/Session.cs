// The start: does the Unity player's part for the app's scripts. It points NetworkManager at the server, registers
// the scene and prefab tables, loads "MainMenu", runs frames and turns the player's commands into input.
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using UnityEngine;

public class Session
{
	const int FrameCap = 900;
	// 1.5 s of frames with no request: screens' short slide-ins and fades end within it
	const int QuietFrames = 45;

	public Session(string server)
	{
		Engine.Clear();
		NetworkManager.serverIP = server.TrimEnd('/');
		NetworkManager.facebookPostURL = NetworkManager.serverIP + "/me/feed";
		Application.persistentDataPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "bookstore-player-" + Guid.NewGuid().ToString("N"));
		System.IO.Directory.CreateDirectory(Application.persistentDataPath);
		Tables.Register();
	}

	public string Start()
	{
		Engine.LoadScene("MainMenu");
		RunUntilIdle();
		return Screen();
	}

	/// <summary>Runs one command and answers what the screen then shows, or why it can't be carried out.</summary>
	public string Execute(string line)
	{
		try { return Run(line); }
		catch (Exception e) when (e is ArgumentException || e is FormatException || e is IndexOutOfRangeException || e is InvalidCastException) { return "can't: " + e.Message + "\n"; }
	}

	string Run(string line)
	{
		string[] w = line.Trim().Split(new[] { ' ' }, 2);
		string cmd = w[0], arg = w.Length > 1 ? w[1] : "";
		switch (cmd)
		{
			case "screen": return Screen();
			case "scene": return SceneText();
			case "click": Press(Target(arg), 0); break;
			case "hold": Press(Target(arg), 30); break;
			case "drag":
				string[] d = arg.Split(' ');
				float[] p = d.Take(4).Select(float.Parse).ToArray();
				Drag(new Vector2(p[0], p[1]), new Vector2(p[2], p[3]), d.Length > 4 && d[4] == "hold");
				break;
			case "pinch":
				float[] q = arg.Split(' ').Select(float.Parse).ToArray();
				Pinch(new Vector2(q[0], q[1]), q[2], q[3]);
				break;
			case "static":
				string[] f = arg.Split(new[] { ' ' }, 3);
				AndroidJavaObject.Statics[f[0] + "." + f[1]] = f[2];
				return "";
			case "pause": Engine.Notify("OnApplicationPause", true); break;
			case "resume": Engine.Notify("OnApplicationPause", false); break;
			case "quit": Engine.Notify("OnApplicationQuit"); return Screen();
			case "type": GUI.Type(arg); Frames(1); break;
			case "key":
				if (arg == "Backspace") GUI.Backspace();
				else if (arg == "Return" && iPhoneKeyboard.visible) iPhoneKeyboard.Close();
				else Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), arg));
				Frames(1);
				break;
			case "pick": Physics.picked = arg == "" ? null : GameObject.Find(arg); break;
			case "send":
				string[] s = arg.Split(new[] { ' ' }, 3);
				GameObject target = GameObject.Find(s[0]);
				if (target == null) throw new ArgumentException("no object " + s[0]);
				if (s.Length > 2) target.SendMessage(s[1], s[2]); else target.SendMessage(s[1]);
				break;
			case "wait": Frames(int.Parse(arg)); return Screen();
			default: return "unknown command " + cmd + "\n";
		}
		RunUntilIdle();
		return Screen();
	}

	/// <summary>A command's point: "X Y", or the centre of the newest drawn item whose text or texture holds the text.</summary>
	Vector2 Target(string arg)
	{
		string[] p = arg.Split(' ');
		float x, y;
		if (p.Length == 2 && float.TryParse(p[0], out x) && float.TryParse(p[1], out y)) return new Vector2(x, y);
		DrawnItem item = GUI.LastFrame.LastOrDefault(d => (d.text ?? "").Contains(arg)) ?? GUI.LastFrame.LastOrDefault(d => (d.texture ?? "").Contains(arg));
		if (item == null) throw new ArgumentException("nothing drawn holds \"" + arg + "\"");
		return item.rect.center;
	}

	static Vector2 ScreenPoint(Vector2 gui) { return new Vector2(gui.x, UnityEngine.Screen.height - gui.y); }

	public void Press(Vector2 at, int stillFrames)
	{
		Input.pointerPosition = ScreenPoint(at);
		Input.pointerDown = true;
		Frames(1 + stillFrames);
		Input.pointerDown = false;
		Frames(1);
	}

	/// <summary>Press, move over a few frames, release; a hold-drag first stays still about 1 s.</summary>
	public void Drag(Vector2 from, Vector2 to, bool hold = false)
	{
		Input.pointerPosition = ScreenPoint(from);
		Input.pointerDown = true;
		Frames(hold ? 31 : 1);
		for (int i = 1; i <= 5; i++) { Input.pointerPosition = ScreenPoint(from + (to - from) * (i / 5f)); Frames(1); }
		Input.pointerDown = false;
		Frames(1);
	}

	/// <summary>Two fingers about the point, side by side, move from one distance apart to another, then lift.</summary>
	public void Pinch(Vector2 at, float from, float to)
	{
		Input.pointerDown = Input.secondDown = true;
		for (int i = 0; i <= 5; i++)
		{
			float half = (from + (to - from) * (i / 5f)) / 2;
			Input.pointerPosition = ScreenPoint(at - new Vector2(half, 0));
			Input.secondPosition = ScreenPoint(at + new Vector2(half, 0));
			Frames(1);
		}
		Input.pointerDown = Input.secondDown = false;
		Frames(1);
	}

	public void Frames(int n) { for (int i = 0; i < n; i++) Engine.Frame(); }

	/// <summary>Runs frames until no request is pending or running and no scene load waits, or the frame cap.
	/// A request's worker thread shows in NetworkManager's counts only once it runs, so quiet frames take real time too.</summary>
	public void RunUntilIdle()
	{
		int quiet = 0;
		for (int i = 0; i < FrameCap && quiet < QuietFrames; i++)
		{
			Thread.Sleep(Busy() ? 2 : 1);
			Engine.Frame();
			quiet = Busy() ? 0 : quiet + 1;
		}
	}

	static bool Busy()
	{
		if (Engine.IsLoadPending || Engine.IsDownloading) return true;
		AppManager app = AppManager.instance;
		if (!app) return false;
		NetworkManager net = app.NetworkManager();
		if (!net) return false;
		ICollection responses = (ICollection)typeof(NetworkManager).GetField("_responseQueue", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(net);
		return net.GetPendingRequestCount() > 0 || net.GetActiveConnectionsCount() > 0 || responses.Count > 0;
	}

	public string Screen()
	{
		StringBuilder sb = new StringBuilder();
		foreach (DrawnItem d in GUI.LastFrame) sb.AppendLine(d.ToString());
		foreach (string call in AndroidJavaObject.Calls) sb.AppendLine("device   " + call);
		AndroidJavaObject.Calls.Clear();
		foreach (string url in Application.OpenedURLs) sb.AppendLine("open-url " + url);
		Application.OpenedURLs.Clear();
		return sb.ToString();
	}

	public string SceneText()
	{
		StringBuilder sb = new StringBuilder();
		foreach (GameObject g in Engine.Roots()) Describe(g, g.name, sb);
		return sb.ToString();
	}

	static void Describe(GameObject g, string path, StringBuilder sb)
	{
		string comps = string.Join(", ", g.GetComponents(typeof(Component)).Where(c => !(c is Transform)).Select(c => c.GetType().Name));
		sb.AppendLine(path + (g.activeInHierarchy ? "" : " (inactive)") + "  layer " + g.layer + "  [" + comps + "]");
		foreach (Transform t in g.transform) Describe(t.gameObject, path + "/" + t.name, sb);
	}
}
