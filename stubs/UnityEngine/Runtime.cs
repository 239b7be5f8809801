// Stand-in for Unity 4's Time, Input, Application, Screen, SystemInfo, QualitySettings and WWW (engine not available here).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;

namespace UnityEngine
{
	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		BackQuote = 96, A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Delete = 127, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, Home = 278, End = 279,
		RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, Mouse0 = 323, Mouse1 = 324, Mouse2 = 325
	}

	public static class Time
	{
		static readonly Stopwatch clock = Stopwatch.StartNew();
		static double lastFrame;
		public static float time { get; private set; }
		public static float deltaTime { get; private set; }
		public static float smoothDeltaTime { get; private set; }
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float realtimeSinceStartup { get { return (float)clock.Elapsed.TotalSeconds; } }
		public static int frameCount { get; private set; }

		internal static void BeginFrame(float? dt)
		{
			double now = clock.Elapsed.TotalSeconds;
			deltaTime = dt ?? (frameCount == 0 ? 0.016f : Math.Min(0.333f, (float)(now - lastFrame)));
			lastFrame = now;
			smoothDeltaTime = frameCount == 0 ? deltaTime : smoothDeltaTime * 0.8f + deltaTime * 0.2f;
			time += deltaTime;
			frameCount++;
		}
		internal static void Reset() { time = 0; frameCount = 0; lastFrame = clock.Elapsed.TotalSeconds; }
	}

	/// <summary>Input state fed by the host: held keys, buttons and mouse buttons, axes and the mouse position.</summary>
	public static class Input
	{
		static readonly HashSet<string> held = new HashSet<string>(), down = new HashSet<string>(), up = new HashSet<string>();
		static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
		public static Vector3 mousePosition { get; set; }

		/// <summary>Presses or releases a key ("key:Space"), a button ("button:Fire1") or a mouse button ("mouse:0").</summary>
		public static void Set(string control, bool pressed)
		{
			if (pressed && held.Add(control)) down.Add(control);
			else if (!pressed && held.Remove(control)) up.Add(control);
		}
		public static void SetAxis(string axisName, float value) { axes[axisName] = value; }
		internal static void EndFrame() { down.Clear(); up.Clear(); }
		internal static void Reset() { held.Clear(); down.Clear(); up.Clear(); axes.Clear(); }

		public static bool GetButton(string buttonName) { return held.Contains("button:" + buttonName); }
		public static bool GetButtonDown(string buttonName) { return down.Contains("button:" + buttonName); }
		public static bool GetButtonUp(string buttonName) { return up.Contains("button:" + buttonName); }
		public static bool GetKey(KeyCode key) { return held.Contains("key:" + key); }
		public static bool GetKeyDown(KeyCode key) { return down.Contains("key:" + key); }
		public static bool GetKeyUp(KeyCode key) { return up.Contains("key:" + key); }
		public static bool GetMouseButton(int button) { return held.Contains("mouse:" + button); }
		public static bool GetMouseButtonDown(int button) { return down.Contains("mouse:" + button); }
		public static bool GetMouseButtonUp(int button) { return up.Contains("mouse:" + button); }
		public static float GetAxisRaw(string axisName) { axes.TryGetValue(axisName, out float v); return v; }
		/// <summary>
		/// GetAxis returns the raw value given to SetAxis without smoothing. Unity's GetAxis eases
		/// keyboard and joystick axes toward their target instead.
		/// </summary>
		public static float GetAxis(string axisName) { return GetAxisRaw(axisName); }
	}

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		static LogCallback logCallback;
		public static int loadedLevel { get; internal set; } = -1;
		public static string loadedLevelName { get; internal set; }
		/// <summary>
		/// This stub always returns false, while Unity returns true when running inside the editor.
		/// </summary>
		public static bool isEditor { get { return false; } }

		public static void LoadLevel(int index) { Engine.RequestLevel(index); }
		public static void LoadLevel(string name) { Engine.RequestLevel(Engine.LevelIndex(name)); }
		public static void Quit()
		{
			if (Engine.Quitting) return;
			Engine.Broadcast("OnApplicationQuit");
			Engine.Quitting = true;
			Network.Disconnect();
		}
		/// <summary>
		/// This stub only prints the URL to the console, while Unity opens it in the system's
		/// browser.
		/// </summary>
		public static void OpenURL(string url) { Console.WriteLine("[OpenURL] " + url); }
		public static void RegisterLogCallback(LogCallback handler) { logCallback = handler; }

		static readonly object writeLock = new object();
		internal static void Write(LogType type, object message)
		{
			string text = message == null ? "Null" : message.ToString();
			lock (writeLock) Console.WriteLine("[" + type + "] " + text);
			logCallback?.Invoke(text, type == LogType.Exception ? (message as Exception)?.StackTrace ?? "" : "", type);
		}
	}

	public static class Screen
	{
		/// <summary>
		/// Width and height are fixed at 1280 by 720 here, while Unity reports the current size of
		/// the game window or screen.
		/// </summary>
		public static int width { get { return 1280; } }
		public static int height { get { return 720; } }
		public static bool showCursor { get; set; } = true;
		public static bool lockCursor { get; set; }
	}

	public static class SystemInfo
	{
		public static int graphicsDeviceID
		{
			get { return Environment.GetCommandLineArgs().Any(a => a == "-batchmode" || a == "-nographics") ? 0 : 1; }
		}
	}

	public static class QualitySettings
	{
		public static int vSyncCount { get; set; }
		static int level = 3;
		public static int GetQualityLevel() { return level; }
	}

	/// <summary>Fetches file:// paths from disk and http(s):// with HttpClient, on a thread, at construction.</summary>
	public sealed class WWW
	{
		static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
		volatile bool done;
		public string url { get; private set; }
		public byte[] bytes { get; private set; }
		public string error { get; private set; }
		public bool isDone { get { return done; } }
		public string text { get { return bytes == null ? "" : System.Text.Encoding.UTF8.GetString(bytes); } }
		public Texture2D texture
		{
			get { var t = new Texture2D(2, 2); if (bytes != null) t.LoadImage(bytes); return t; }
		}

		public WWW(string url)
		{
			this.url = url;
			new Thread(() =>
			{
				try
				{
					if (url.StartsWith("file://")) bytes = File.ReadAllBytes(url.Substring("file://".Length));
					else
					{
						HttpResponseMessage response = http.GetAsync(url).Result;
						bytes = response.Content.ReadAsByteArrayAsync().Result;
						if (!response.IsSuccessStatusCode) error = (int)response.StatusCode + " " + response.ReasonPhrase;
					}
				}
				catch (Exception e) { error = (e.InnerException ?? e).Message; }
				done = true;
			}) { IsBackground = true }.Start();
		}
	}
}
