// Stand-in for Unity 4's immediate-mode GUI (GUI, GUILayout, GUIStyle, GUIContent, GUISkin, Event) (engine not available here).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Imitates Unity's immediate-mode GUI by recording each control as a line of text instead of
	/// drawing it. GUIHost.RunPasses calls the OnGUI code once per queued event and then for a
	/// Repaint pass, clearing the per-pass lists, counters and tooltip before each pass. Only the
	/// Repaint pass's lines and button texts are kept for Screen and HasControl. A queued click is
	/// taken by the first Button or Toggle drawn with that text during the next frame's passes.
	/// Text fields are numbered from 1 in drawing order, and typed keys go to the focused one.
	/// </summary>
	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

	public enum EventType { MouseDown = 0, MouseUp = 1, MouseMove = 2, MouseDrag = 3, KeyDown = 4, KeyUp = 5, ScrollWheel = 6, Repaint = 7, Layout = 8, Used = 12 }

	/// <summary>The event of the current GUI pass.</summary>
	public sealed class Event
	{
		public static Event current { get; internal set; }
		public EventType type;
		public KeyCode keyCode;
		public char character;
		public Vector2 mousePosition;
	}

	[Serializable]
	public class GUIStyleState
	{
		public Color textColor = Color.black;
	}

	[Serializable]
	public class GUIStyle
	{
		public string name = "";
		public int fontSize;
		public TextAnchor alignment;
		public GUIStyleState normal = new GUIStyleState();

		public GUIStyle() { }
		public GUIStyle(GUIStyle other)
		{
			name = other.name;
			fontSize = other.fontSize;
			alignment = other.alignment;
			normal = new GUIStyleState { textColor = other.normal.textColor };
		}

		/// <summary>The skin's style of that name ("label", "button", "box", "textfield"), as Unity looks it up.</summary>
		public static implicit operator GUIStyle(string str)
		{
			GUISkin skin = GUI.skin;
			foreach (GUIStyle style in new[] { skin.label, skin.button, skin.box, skin.textField })
				if (string.Equals(style.name, str, StringComparison.OrdinalIgnoreCase)) return style;
			return new GUIStyle { name = str };
		}

		/// <summary>Text size with a fixed glyph: lines of fontSize (16 by default) pixels, characters half as wide.</summary>
		public Vector2 CalcSize(GUIContent content)
		{
			float lineHeight = fontSize > 0 ? fontSize : 16;
			string[] lines = (content.text ?? "").Split('\n');
			int longest = 0;
			foreach (string line in lines) longest = Math.Max(longest, line.Length);
			return new Vector2(longest * lineHeight / 2, lines.Length * lineHeight);
		}
	}

	[Serializable]
	public class GUIContent
	{
		public string text = "";
		public string tooltip = "";

		public GUIContent() { }
		public GUIContent(string text) { this.text = text; }
		public GUIContent(string text, string tooltip) { this.text = text; this.tooltip = tooltip; }
	}

	public sealed class GUISkin : Object
	{
		public GUIStyle label = new GUIStyle { name = "label" };
		public GUIStyle button = new GUIStyle { name = "button", alignment = TextAnchor.MiddleCenter };
		public GUIStyle box = new GUIStyle { name = "box", alignment = TextAnchor.UpperCenter };
		public GUIStyle textField = new GUIStyle { name = "textfield" };
	}

	public sealed class GUILayoutOption
	{
		internal GUILayoutOption() { }
	}

	public static class GUI
	{
		static GUISkin defaultSkin;
		/// <summary>
		/// Stored only: nothing here tints controls with it, while Unity tints each control drawn
		/// after it is set.
		/// </summary>
		public static Color color { get; set; } = Color.white;
		/// <summary>
		/// Stored only, while Unity uses it to order the OnGUI output of different scripts.
		/// </summary>
		public static int depth { get; set; }
		public static string tooltip { get; set; } = "";
		public static GUISkin skin
		{
			get { return defaultSkin ?? (defaultSkin = new GUISkin { name = "GameSkin" }); }
			set { defaultSkin = value; }
		}

		/// <summary>
		/// Position and style are ignored and only a line is recorded, none for empty text, whereas
		/// Unity draws the text in the rectangle with the style.
		/// </summary>
		public static void Label(Rect position, string text) { GUIHost.Text("label", text); }
		public static void Label(Rect position, string text, GUIStyle style) { GUIHost.Text("label", text); }
		public static void Box(Rect position, string text) { GUIHost.Text("box", text); }
		public static void Box(Rect position, string text, GUIStyle style) { GUIHost.Text("box", text); }
		/// <summary>
		/// Records nothing in this stub because the text passed is null, while Unity draws the
		/// texture in the rectangle.
		/// </summary>
		public static void DrawTexture(Rect position, Texture image) { GUIHost.Text("texture", null); }
		public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords) { GUIHost.Text("texture", null); }
		public static void SetNextControlName(string name) { GUIHost.nextName = name; }
		public static void FocusControl(string name) { GUIHost.focusName = name; GUIHost.focusNumber = 0; }
	}

	public static class GUILayout
	{
		public static bool Button(string text, params GUILayoutOption[] options) { return GUIHost.Pressable("button", new GUIContent(text), false); }
		public static bool Button(GUIContent content, params GUILayoutOption[] options) { return GUIHost.Pressable("button", content, false); }
		public static bool Button(GUIContent content, GUIStyle style, params GUILayoutOption[] options) { return GUIHost.Pressable("button", content, false); }
		public static bool Toggle(bool value, string text, params GUILayoutOption[] options) { return GUIHost.Pressable(value ? "toggle on" : "toggle off", new GUIContent(text), value); }
		public static void Label(string text, params GUILayoutOption[] options) { GUIHost.Text("label", text); }
		public static string TextField(string text, int maxLength, params GUILayoutOption[] options) { return GUIHost.TextField(text, maxLength, false); }
		public static string TextArea(string text, int maxLength, params GUILayoutOption[] options) { return GUIHost.TextField(text, maxLength, true); }

		public static void BeginHorizontal(params GUILayoutOption[] options) { GUIHost.nesting++; }
		public static void EndHorizontal() { GUIHost.nesting--; }
		public static void BeginArea(Rect screenRect) { GUIHost.nesting++; }
		public static void EndArea() { GUIHost.nesting--; }
		/// <summary>
		/// Returns the scroll position unchanged, while Unity returns it after the user's scrolling
		/// in this pass.
		/// </summary>
		public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) { GUIHost.nesting++; return scrollPosition; }
		public static void EndScrollView() { GUIHost.nesting--; }

		/// <summary>
		/// These options carry no size and every layout call ignores them, whereas Unity sizes the
		/// control from them.
		/// </summary>
		public static GUILayoutOption Width(float width) { return new GUILayoutOption(); }
		public static GUILayoutOption Height(float height) { return new GUILayoutOption(); }
		public static GUILayoutOption MaxWidth(float maxWidth) { return new GUILayoutOption(); }
		public static GUILayoutOption MaxHeight(float maxHeight) { return new GUILayoutOption(); }
	}

	/// <summary>
	/// The engine's side of the GUI: runs the passes of a frame and takes the host's clicks, field
	/// texts and keys; keeps what the last Repaint pass drew.
	/// </summary>
	public static class GUIHost
	{
		static readonly List<Event> events = new List<Event>();
		static readonly List<string> clicks = new List<string>(), frameClicks = new List<string>();
		static readonly Dictionary<int, string> fields = new Dictionary<int, string>();
		static List<string> drawn = new List<string>(), lastScreen = new List<string>();
		static HashSet<string> pressables = new HashSet<string>(), lastPressables = new HashSet<string>();
		static string hovered;		// text of the last control clicked: the mouse stays over it (its tooltip shows)
		static int fieldCount;
		static readonly HashSet<string> namesDrawn = new HashSet<string>();
		internal static int nesting, focusNumber;
		internal static string nextName, focusName;

		/// <summary>Whether a Button/Toggle took the last host click.</summary>
		public static bool LastClickHit { get; private set; }

		/// <summary>One pass per queued event, then a Repaint pass; <paramref name="onGUI"/> calls every OnGUI.</summary>
		public static void RunPasses(Action onGUI)
		{
			Vector3 mouse = Input.mousePosition;
			Vector2 mousePosition = new Vector2(mouse.x, UnityEngine.Screen.height - mouse.y);
			List<Event> passes = new List<Event>(events);
			events.Clear();
			passes.Add(new Event { type = EventType.Repaint });
			frameClicks.Clear();
			frameClicks.AddRange(clicks);
			clicks.Clear();
			foreach (Event e in passes)
			{
				e.mousePosition = mousePosition;
				Event.current = e;
				drawn = new List<string>();
				pressables = new HashSet<string>();
				fieldCount = 0; nesting = 0; nextName = null; namesDrawn.Clear();
				GUI.tooltip = "";
				onGUI();
				if (nesting != 0) Debug.LogError("GUI Error: layout groups (BeginArea/BeginHorizontal/BeginScrollView) are not balanced");
				if (e.type != EventType.Repaint) continue;
				if (focusName != null && !namesDrawn.Contains(focusName)) focusName = null;
				if (focusNumber > fieldCount) focusNumber = 0;
				if (!string.IsNullOrEmpty(GUI.tooltip)) drawn.Add("[tooltip] " + GUI.tooltip);
				lastScreen = drawn;
				lastPressables = pressables;
			}
			frameClicks.Clear();
			Event.current = null;
		}

		/// <summary>Next frame, the Button/Toggle with this text returns true in the first pass that draws it.</summary>
		public static void Click(string text)
		{
			clicks.Add(text);
			LastClickHit = false;
			events.Add(new Event { type = EventType.MouseDown });
		}

		/// <summary>Whether the last Repaint pass drew a Button/Toggle with this text.</summary>
		public static bool HasControl(string text) { return lastPressables.Contains(text); }

		/// <summary>TextField/TextArea number <paramref name="number"/> (from 1, in drawing order) returns this text once and takes the keyboard focus.</summary>
		public static void Field(int number, string text) { fields[number] = text; }

		/// <summary>Queues a KeyDown event; KeyCode.None with a character is a typed character.</summary>
		public static void Key(KeyCode key, char character)
		{
			events.Add(new Event { type = EventType.KeyDown, keyCode = key, character = character });
		}

		/// <summary>Queues a KeyUp event.</summary>
		public static void KeyUp(KeyCode key) { events.Add(new Event { type = EventType.KeyUp, keyCode = key }); }

		/// <summary>What the last Repaint pass drew: "[label] text", "[box] text", "[button] text", "[toggle on] text", "[field 2] text", "[tooltip] text".</summary>
		public static IList<string> Screen() { return lastScreen.AsReadOnly(); }

		internal static void Reset()
		{
			events.Clear(); clicks.Clear(); frameClicks.Clear(); fields.Clear();
			drawn = new List<string>(); lastScreen = new List<string>();
			pressables = new HashSet<string>(); lastPressables = new HashSet<string>();
			hovered = null; nextName = null; focusName = null; focusNumber = 0; fieldCount = 0; nesting = 0;
			LastClickHit = false; Event.current = null;
			GUI.tooltip = ""; GUI.color = Color.white; GUI.depth = 0;
		}

		// ---- controls ----
		internal static void Text(string kind, string text)
		{
			nextName = null;
			if (!string.IsNullOrEmpty(text)) drawn.Add("[" + kind + "] " + text);
		}

		internal static bool Pressable(string kind, GUIContent content, bool value)
		{
			nextName = null;
			string text = content.text ?? "";
			drawn.Add("[" + kind + "] " + text);
			pressables.Add(text);
			bool hit = frameClicks.Remove(text);
			if (hit) { LastClickHit = true; hovered = text; }
			if (text == hovered && !string.IsNullOrEmpty(content.tooltip)) GUI.tooltip = content.tooltip;
			return kind == "button" ? hit : value != hit;
		}

		internal static string TextField(string text, int maxLength, bool multiline)
		{
			string name = nextName;
			nextName = null;
			int number = ++fieldCount;
			text = text ?? "";
			if (name != null) namesDrawn.Add(name);
			if (fields.TryGetValue(number, out string set))
			{
				fields.Remove(number);
				text = set;
				focusNumber = number; focusName = null;
			}
			else if (Event.current.type == EventType.KeyDown && HasFocus(number, name))
			{
				Event e = Event.current;
				if (e.keyCode == KeyCode.Backspace)
				{
					if (text.Length > 0) text = text.Substring(0, text.Length - 1);
				}
				else if (e.character != '\0' && (!char.IsControl(e.character) || (multiline && e.character == '\n')))
					text += e.character;
			}
			if (maxLength >= 0 && text.Length > maxLength) text = text.Substring(0, maxLength);
			drawn.Add("[field " + number + "] " + text);
			return text;
		}

		static bool HasFocus(int number, string name)
		{
			if (focusName != null) return name == focusName;
			if (focusNumber > 0) return number == focusNumber;
			return number == 1;
		}
	}
}
