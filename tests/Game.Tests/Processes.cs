using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading;

/// <summary>A built program (host.dll or MasterServer.dll next to the test assembly) run as a process: commands on stdin, lines from stdout.</summary>
public sealed class GameProcess : IDisposable
{
	public static readonly TimeSpan Timeout = TimeSpan.FromSeconds(45);
	readonly Process process;
	readonly List<string> lines = new List<string>();
	int cursor;	// Expect looks at the lines after the last match
	public readonly string Name;

	public GameProcess(string name, string dll, string workDir, params string[] args)
	{
		Name = name;
		var info = new ProcessStartInfo("dotnet") { WorkingDirectory = workDir, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
		info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, dll));
		foreach (string a in args) info.ArgumentList.Add(a);
		info.Environment["XDG_CONFIG_HOME"] = workDir;	// the game's roaming folder (settings, user levels): not the user's
		process = new Process { StartInfo = info };
		process.OutputDataReceived += (_, e) => Add(e.Data);
		process.ErrorDataReceived += (_, e) => Add(e.Data);
		process.Start();
		process.BeginOutputReadLine();
		process.BeginErrorReadLine();
	}

	void Add(string line)
	{
		if (line != null) lock (lines) { lines.Add(line); Monitor.PulseAll(lines); }
	}

	/// <summary>Writes commands to the program's standard input, one a line.</summary>
	public GameProcess Send(params string[] commands)
	{
		foreach (string c in commands) process.StandardInput.WriteLine(c);
		process.StandardInput.Flush();
		return this;
	}

	/// <summary>Waits for the next line (after the last one matched) that contains every part; returns it.</summary>
	public string Expect(params string[] parts)
	{
		DateTime end = DateTime.UtcNow + Timeout;
		lock (lines)
			while (true)
			{
				for (; cursor < lines.Count; cursor++)
					if (parts.All(lines[cursor].Contains)) return lines[cursor++];
				TimeSpan left = end - DateTime.UtcNow;
				if (left <= TimeSpan.Zero)
					throw new TimeoutException(Name + (process.HasExited ? " (exited, code " + process.ExitCode + ")" : "") + ": no line with '"
						+ string.Join("' + '", parts) + "'. Last lines:\n" + string.Join("\n", lines.Skip(Math.Max(0, lines.Count - 40))));
				Monitor.Wait(lines, left);
			}
	}

	/// <summary>Waits for lines containing each text, in this order.</summary>
	public void ExpectInOrder(params string[] texts) { foreach (string t in texts) Expect(t); }

	/// <summary>Lines from the next one on up to the first containing the text (included).</summary>
	public string Until(string last)
	{
		int from;
		lock (lines) from = cursor;
		Expect(last);
		lock (lines) return string.Join("\n", lines.Skip(from).Take(cursor - from));
	}

	/// <summary>Runs a debug console command (open, type, Return, close); returns its output up to the line containing 'last'.</summary>
	public string Console(string command, string last)
	{
		Send("key BackQuote", "type " + command, "key Return", "key End");
		Expect("> key Return");
		return Until(last);
	}

	/// <summary>Skips the splash screen and waits for the main menu.</summary>
	public GameProcess ToMenu()
	{
		for (int i = 0; i < 40; i++)
		{
			if (Send("key Space", "where HostButton").Expect("[where] HostButton").Contains(" active")) return this;
			Thread.Sleep(250);
		}
		throw new TimeoutException(Name + ": the main menu did not show");
	}

	public int Id => process.Id;
	public bool Exited => process.HasExited;
	public int Count(string text) { lock (lines) return lines.Count(l => l.Contains(text)); }
	public bool WaitExit() { return process.WaitForExit((int)Timeout.TotalMilliseconds); }
	/// <summary>Sends a Unix signal (STOP, CONT, KILL) to the process.</summary>
	public void Signal(string signal) { Process.Start("kill", "-" + signal + " " + process.Id).WaitForExit(); }

	public void Dispose()
	{
		try { if (!process.HasExited) { Signal("CONT"); process.Kill(true); process.WaitForExit(5000); } } catch (InvalidOperationException) { }
	}

	// ---- set-up ----

	/// <summary>A free TCP port on 127.0.0.1 below 49151 (the game resets higher ports to its defaults).</summary>
	public static int FreePort()
	{
		var random = new Random();
		while (true) { int port = random.Next(20000, 32000); if (PortFree(port)) return port; }
	}

	public static bool PortFree(int port)
	{
		try { var l = new TcpListener(IPAddress.Loopback, port); l.Start(); l.Stop(); return true; }
		catch (SocketException) { return false; }
	}

	/// <summary>A temp working directory with Levels/test.lvl from the repository and a Settings.xml (master server, server port, player name).</summary>
	public static string Home(int masterPort, int serverPort, string playerName)
	{
		string dir = Path.Combine(Path.GetTempPath(), "netjobs-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(Path.Combine(dir, "Levels"));
		File.Copy(Path.Combine(RepoRoot(), "Levels", "test.lvl"), Path.Combine(dir, "Levels", "test.lvl"));
		File.WriteAllText(Path.Combine(dir, "Settings.xml"), "<?xml version=\"1.0\"?>\n<Settings><masterServerAddress>127.0.0.1</masterServerAddress><masterServerPort>"
			+ masterPort + "</masterServerPort><serverPort>" + serverPort + "</serverPort><playerName>" + playerName + "</playerName></Settings>");
		return dir;
	}

	/// <summary>The folder with Game.slnx above the test assembly, or (output outside the repository, BUILD_TAG) above this source file.</summary>
	static string RepoRoot([CallerFilePath] string source = "")
	{
		foreach (string start in new[] { AppContext.BaseDirectory, Path.GetDirectoryName(source) })
			for (DirectoryInfo d = new DirectoryInfo(start); d != null; d = d.Parent)
				if (File.Exists(Path.Combine(d.FullName, "Game.slnx"))) return d.FullName;
		throw new DirectoryNotFoundException("Game.slnx not found above " + AppContext.BaseDirectory);
	}
}
