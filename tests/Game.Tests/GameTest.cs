using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each test starts from an empty engine in a fresh working directory with a Levels folder.</summary>
public abstract class GameTest : IDisposable
{
	readonly string home = Environment.CurrentDirectory;
	protected readonly string dir = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));

	protected GameTest()
	{
		Engine.Reset();
		Directory.CreateDirectory(Path.Combine(dir, "Levels"));
		Environment.CurrentDirectory = dir;
	}

	public void Dispose()
	{
		Engine.Reset();
		Environment.CurrentDirectory = home;
		try { Directory.Delete(dir, true); } catch (IOException) { }
	}

	/// <summary>Builds objects as a scene load does: Awake after the whole scene is built.</summary>
	protected static void Scene(Action build) { Engine.RegisterScene(9, "Test", build); Engine.LoadScene(9); }
	protected static void Frames(int count, float dt = 0.02f) { for (int i = 0; i < count; i++) Engine.Frame(dt); }

	/// <summary>Starts the game as `dotnet run --project host` does: a settings file in the working directory (its own ports),
	/// the repository's test level in ./Levels/.</summary>
	protected static void StartGame([CallerFilePath] string source = "")
	{
		if (!File.Exists("Settings.xml"))
			File.WriteAllText("Settings.xml", "<Settings><masterServerAddress>127.0.0.1</masterServerAddress><masterServerPort>"
				+ GameProcess.FreePort() + "</masterServerPort><serverPort>" + GameProcess.FreePort() + "</serverPort></Settings>");
		if (!File.Exists("Levels/test.lvl")) File.Copy(Path.Combine(Path.GetDirectoryName(source), "../../Levels/test.lvl"), "Levels/test.lvl");
		Prefabs.Register();
		Scenes.Register();
		Engine.LoadScene(0);
		Frames(1);
	}

	/// <summary>The game started (StartGame), then its scene 1.</summary>
	protected static void MainScene()
	{
		StartGame();
		Engine.LoadScene(1); Frames(1);
	}

	protected static T Get<T>(object target, string field) { return (T)Field(target.GetType(), field).GetValue(target); }
	protected static void Set(object target, string field, object value) { Field(target.GetType(), field).SetValue(target, value); }
	static FieldInfo Field(Type type, string name)
	{
		for (Type t = type; t != null; t = t.BaseType)
		{
			FieldInfo f = t.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			if (f != null) return f;
		}
		throw new MissingFieldException(type.Name, name);
	}
}
