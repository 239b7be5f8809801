// The start program: plays the engine's part of loading scenes and running frames, fed by commands on standard input.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Stopwatch = System.Diagnostics.Stopwatch;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using Object = UnityEngine.Object;

public static class Program
{
	const double FrameSeconds = 1.0 / 60.0;

	static readonly BlockingCollection<string> lines = new BlockingCollection<string>();
	static readonly Stopwatch clock = Stopwatch.StartNew();
	/// <summary>Controls to release: when the time has come, or after a number of frames.</summary>
	static readonly List<Release> releases = new List<Release>();
	static double resumeAt;     // no command before this time (wait)
	static int framesBeforeNext; // frames to run before the next command
	static bool endOfInput;
	static GameObject hovered;  // the NGUI object last clicked: the mouse rests on it (its tooltip shows)

	class Release { public Action action; public double at; public int frames; }

	public static void Main(string[] args)
	{
		Prefabs.Register();
		Scenes.Register();
		Engine.LoadScene(0);

		var reader = new Thread(() =>
		{
			string line;
			while ((line = Console.In.ReadLine()) != null) lines.Add(line);
			lines.CompleteAdding();
		}) { IsBackground = true };
		reader.Start();

		while (!Engine.Quitting)
		{
			double start = clock.Elapsed.TotalSeconds;
			RunCommands();
			if (Engine.Quitting) break;
			Engine.Frame();
			AfterFrame();
			double rest = FrameSeconds - (clock.Elapsed.TotalSeconds - start);
			if (rest > 0) Thread.Sleep(TimeSpan.FromSeconds(rest));
		}
	}

	/// <summary>Runs the queued commands until one asks for time (frames or a wait) or the queue is empty.</summary>
	static void RunCommands()
	{
		while (!Engine.Quitting && framesBeforeNext <= 0 && clock.Elapsed.TotalSeconds >= resumeAt)
		{
			if (!lines.TryTake(out string line))
			{
				if (lines.IsAddingCompleted && lines.Count == 0 && !endOfInput)
				{
					endOfInput = true;
					Out("host", "end of input: quit");
					Application.Quit();
				}
				return;
			}
			if (string.IsNullOrWhiteSpace(line)) continue;
			Console.WriteLine("> " + line.Trim());
			try { Run(line.Trim()); }
			catch (Exception e) { Out("host", "error in '" + line.Trim() + "': " + e.Message); }
		}
	}

	static void AfterFrame()
	{
		if (framesBeforeNext > 0) framesBeforeNext--;
		double now = clock.Elapsed.TotalSeconds;
		foreach (Release r in releases.ToArray())
		{
			if (r.frames > 0) { r.frames--; if (r.frames > 0) continue; }
			else if (now < r.at) continue;
			releases.Remove(r);
			r.action();
		}
	}

	static void Out(string tag, string text) { Console.WriteLine("[" + tag + "] " + text); }

	static void Run(string line)
	{
		int space = line.IndexOf(' ');
		string command = (space < 0 ? line : line.Substring(0, space)).ToLowerInvariant();
		string rest = space < 0 ? "" : line.Substring(space + 1).Trim();
		string[] words = rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
		switch (command)
		{
			case "wait":
				resumeAt = clock.Elapsed.TotalSeconds + Number(words, 0, 0f);
				break;
			case "key":
				{
					KeyCode key = (KeyCode)Enum.Parse(typeof(KeyCode), words[0], true);
					Hold("key:" + key, words, () => GUIHost.Key(key, Character(key)), () => GUIHost.KeyUp(key));
					break;
				}
			case "button":
				Hold("button:" + words[0], words, null, null);
				break;
			case "mouse":
				if (words.Length > 2) Input.mousePosition = new Vector3(Number(words, 1, 0f), Number(words, 2, 0f), 0);
				Hold("mouse:" + int.Parse(words[0], CultureInfo.InvariantCulture), new[] { words[0] }, null, null);
				break;
			case "axis":
				Input.SetAxis(string.Join(" ", words, 0, words.Length - 1), Number(words, words.Length - 1, 0f));
				framesBeforeNext = 1;
				break;
			case "type":
				foreach (char c in rest) GUIHost.Key(KeyCode.None, c);
				framesBeforeNext = 1;
				break;
			case "click":
				Click(rest);
				break;
			case "set":
				{
					// the longest leading words that name an active object (names may hold spaces), the rest is the value
					int n = words.Length - 1;
					while (n > 1 && FindActive(string.Join(" ", words, 0, n)) == null) n--;
					SetWidget(string.Join(" ", words, 0, Math.Max(n, 1)), string.Join(" ", words, Math.Max(n, 1), words.Length - Math.Max(n, 1)));
					framesBeforeNext = 1;
					break;
				}
			case "field":
				GUIHost.Field(int.Parse(words[0], CultureInfo.InvariantCulture), rest.Substring(words[0].Length).Trim());
				framesBeforeNext = 1;
				break;
			case "screen":
				Screen();
				break;
			case "where":
				Where(rest);
				break;
			case "quit":
				Application.Quit();
				break;
			default:
				Out("host", "unknown command: " + command + " (commands: wait, key, button, axis, mouse, type, click, set, field, screen, where, quit)");
				break;
		}
	}

	static float Number(string[] words, int index, float fallback)
	{
		return words.Length > index ? float.Parse(words[index], CultureInfo.InvariantCulture) : fallback;
	}

	/// <summary>Presses a control; releases it after S seconds (the next command runs after one frame),
	/// or after one frame (the next command runs once the release frame has run).</summary>
	static void Hold(string control, string[] words, Action onPress, Action onRelease)
	{
		Input.Set(control, true);
		onPress?.Invoke();
		var release = new Release { action = () => { Input.Set(control, false); onRelease?.Invoke(); } };
		if (words.Length > 1)
		{
			release.at = clock.Elapsed.TotalSeconds + Number(words, 1, 0f);
			framesBeforeNext = 1;
		}
		else
		{
			release.frames = 1;
			framesBeforeNext = 2;
		}
		releases.Add(release);
	}

	/// <summary>The character a key types, for IMGUI text fields.</summary>
	static char Character(KeyCode key)
	{
		if (key >= KeyCode.A && key <= KeyCode.Z) return (char)('a' + (key - KeyCode.A));
		if (key >= KeyCode.Alpha0 && key <= KeyCode.Alpha9) return (char)('0' + (key - KeyCode.Alpha0));
		if (key == KeyCode.Space) return ' ';
		if (key == KeyCode.BackQuote) return '`';
		return '\0';
	}

	// ---- objects ----

	/// <summary>Every live scene object, active or not, in hierarchy order (roots in creation order, then their children).</summary>
	static IEnumerable<GameObject> AllObjects()
	{
		var all = Engine.SceneObjects().ToList();
		foreach (GameObject root in all.Where(go => go.transform.parent == null))
			foreach (GameObject go in Walk(root)) yield return go;
	}
	static IEnumerable<GameObject> Walk(GameObject go)
	{
		yield return go;
		foreach (Transform child in go.transform)
			foreach (GameObject g in Walk(child.gameObject)) yield return g;
	}

	static GameObject FindActive(string name) { return GameObject.Find(name); }

	/// <summary>An IMGUI button/toggle with that text; else OnClick (as UICamera sends it) on the active object of
	/// that name, or on the object holding an active NGUI label with that text (or the nearest parent that takes clicks).</summary>
	static void Click(string name)
	{
		if (GUIHost.HasControl(name))
		{
			GUIHost.Click(name);
			framesBeforeNext = 1;
			return;
		}
		GameObject go = FindActive(name);
		if (go == null)
		{
			UILabel label = AllObjects().Where(g => g.activeInHierarchy).Select(g => g.GetComponent<UILabel>())
				.FirstOrDefault(l => l != null && l.enabled && l.text == name);
			for (Transform t = label != null ? label.transform : null; t != null && go == null; t = t.parent)
				if (t.GetComponent<UIToggle>() != null || t.GetComponents<MonoBehaviour>().Any(c => OnClickMethod(c.GetType()) != null)) go = t.gameObject;
		}
		if (go == null)
		{
			Out("host", "click: no button, toggle or active object named '" + name + "'");
			return;
		}
		if (hovered != null && hovered != go) hovered.SendMessage("OnTooltip", false);
		if (go.activeInHierarchy) go.SendMessage("OnClick");
		hovered = go;
		if (go.activeInHierarchy) go.SendMessage("OnTooltip", true);
		framesBeforeNext = 1;
	}

	static MethodInfo OnClickMethod(Type type) { return FindMethod(type, "OnClick", 0); }

	static MethodInfo FindMethod(Type type, string name, int parameters)
	{
		for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
		{
			MethodInfo m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
				.FirstOrDefault(x => x.Name == name && x.GetParameters().Length == parameters);
			if (m != null) return m;
		}
		return null;
	}

	/// <summary>Sets the value of the NGUI widget on the active object of that name (its onChange runs).</summary>
	static void SetWidget(string name, string value)
	{
		GameObject go = FindActive(name);
		if (go == null) { Out("host", "set: no active object named '" + name + "'"); return; }
		UIInput input = go.GetComponent<UIInput>();
		UIProgressBar slider = go.GetComponent<UIProgressBar>();
		UIToggle toggle = go.GetComponent<UIToggle>();
		UIPopupList popup = go.GetComponent<UIPopupList>();
		if (input != null) input.value = value;
		else if (slider != null) slider.value = float.Parse(value, CultureInfo.InvariantCulture);
		else if (toggle != null) toggle.value = bool.Parse(value);
		else if (popup != null) popup.value = value;
		else Out("host", "set: '" + name + "' has no input, slider, toggle or popup list");
	}

	/// <summary>Prints what a player sees: the last IMGUI Repaint, then the active NGUI widgets and the tooltip.</summary>
	static void Screen()
	{
		foreach (string line in GUIHost.Screen()) Out("screen", line);
		foreach (GameObject go in AllObjects())
		{
			if (!go.activeInHierarchy) continue;
			foreach (MonoBehaviour c in go.GetComponents<MonoBehaviour>())
			{
				if (!c.enabled) continue;
				string text = null;
				if (c is UILabel label) { if (!IsCaption(go)) text = "label] " + go.name + ": " + label.text; }
				else if (c is UIInput input) text = "input] " + go.name + ": " + input.value;
				else if (c is UIProgressBar bar) text = "slider] " + go.name + Caption(go) + ": " + bar.value.ToString("0.###", CultureInfo.InvariantCulture);
				else if (c is UIToggle toggle) text = "toggle " + (toggle.value ? "on] " : "off] ") + go.name + Caption(go);
				else if (c is UIPopupList popup) text = "popup] " + go.name + ": " + popup.value + " (" + string.Join(" | ", popup.items) + ")";
				else if (c is UIButton button) text = "button] " + go.name + Caption(go) + (button.isEnabled ? "" : " (disabled)");
				if (text != null) Out("screen", "[ngui " + text);
			}
		}
		if (!string.IsNullOrEmpty(UITooltip.text)) Out("screen", "[ngui tooltip] " + UITooltip.text);
	}

	/// <summary>A label that is the caption of its parent's button, toggle or slider (printed with it).</summary>
	static bool IsCaption(GameObject go)
	{
		Transform parent = go.transform.parent;
		return parent != null && (parent.GetComponent<UIButton>() != null || parent.GetComponent<UIToggle>() != null || parent.GetComponent<UIProgressBar>() != null)
			&& parent.GetComponent<UIGameListEnteryData>() == null;
	}

	static string Caption(GameObject go)
	{
		foreach (Transform child in go.transform)
		{
			UILabel label = child.GetComponent<UILabel>();
			if (label != null && label.enabled && child.gameObject.activeSelf && IsCaption(child.gameObject)) return " \"" + label.text + "\"";
		}
		return "";
	}

	static void Where(string name)
	{
		GameObject go = FindActive(name) ?? AllObjects().FirstOrDefault(g => g.name == name);
		if (go == null) { Out("where", name + ": not found"); return; }
		Vector3 p = go.transform.position, e = go.transform.eulerAngles;
		Out("where", name + ": position " + F(p.x) + " " + F(p.y) + " " + F(p.z) + ", rotation " + F(e.x) + " " + F(e.y) + " " + F(e.z)
			+ ", " + (go.activeInHierarchy ? "active" : "inactive") + (go.transform.parent != null ? ", under " + go.transform.parent.gameObject.name : ""));
	}

	static string F(float v) { return v.ToString("0.##", CultureInfo.InvariantCulture); }
}
