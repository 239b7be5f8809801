// Stand-in for Unity's legacy master server (the game server list); the real one is not available here.
//
// Usage: dotnet run --project stubs/MasterServer -- [port]      (default port 7777, listens on 127.0.0.1 TCP)
//
// Protocol: line-based UTF-8 text over TCP, one JSON object per line ('\n' terminated), each with an "op".
// A client keeps one TCP connection open; each connection owns at most one registered host.
//
//   client -> server  {"op":"register","gameType":"..","gameName":"..","comment":"..","port":25000,
//                      "playerLimit":8,"connectedPlayers":1,"passwordProtected":false,"guid":".."}
//       Records the host; its ip is the remote address of this TCP connection (e.g. "127.0.0.1").
//       A later register on the same connection replaces (updates) that connection's record.
//       Missing string fields count as "", missing numbers as 0, missing bools as false.
//   server -> client  {"op":"registered"}
//                or   {"op":"failed","reason":"RegistrationFailedGameName"}   (gameName empty; checked first)
//                or   {"op":"failed","reason":"RegistrationFailedGameType"}   (gameType empty)
//       A failed register leaves any earlier record of this connection unchanged.
//
//   client -> server  {"op":"unregister"}
//       Removes this connection's record. No reply.
//
//   client -> server  {"op":"list","gameType":".."}
//   server -> client  {"op":"list","hosts":[{"gameType":"..","gameName":"..","comment":"..","ip":["127.0.0.1"],
//                      "port":25000,"playerLimit":8,"connectedPlayers":1,"passwordProtected":false,"guid":".."}, ...]}
//       Only hosts whose gameType equals the requested one (ordinal), in order of first registration.
//
//   Lines with another op are ignored. When the connection closes (or sends a line that is not JSON),
//   its record is dropped.
//
// Stdout, one line per event:
//   [MasterServer] listening on 127.0.0.1:<port>
//   [MasterServer] registered '<gameName>' (<gameType>) at <ip>:<port>
//   [MasterServer] updated '<gameName>' (<gameType>) players <connected>/<limit>
//   [MasterServer] removed '<gameName>'

using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;

class HostRecord
{
    public object Owner;
    public string GameType, GameName, Comment, Ip, Guid;
    public int Port, PlayerLimit, ConnectedPlayers;
    public bool PasswordProtected;
}

static class Program
{
    static readonly object Gate = new object();
    static readonly List<HostRecord> Hosts = new List<HostRecord>();

    static void Main(string[] args)
    {
        int port = args.Length > 0 ? int.Parse(args[0]) : 7777;
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Console.WriteLine("[MasterServer] listening on 127.0.0.1:" + port);
        while (true)
        {
            TcpClient client = listener.AcceptTcpClient();
            new Thread(() => Serve(client)) { IsBackground = true }.Start();
        }
    }

    static void Serve(TcpClient client)
    {
        object owner = new object();
        try
        {
            string ip = ((IPEndPoint)client.Client.RemoteEndPoint).Address.ToString();
            using (client)
            using (var stream = client.GetStream())
            using (var reader = new StreamReader(stream, new UTF8Encoding(false)))
            using (var writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" })
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (line.Trim().Length == 0) continue;
                    JsonObject msg = JsonNode.Parse(line).AsObject();
                    string op = Str(msg, "op");
                    if (op == "register") writer.WriteLine(Register(owner, ip, msg).ToJsonString());
                    else if (op == "unregister") Remove(owner);
                    else if (op == "list") writer.WriteLine(List(Str(msg, "gameType")).ToJsonString());
                }
            }
        }
        catch (Exception) { }
        Remove(owner);
    }

    static JsonObject Register(object owner, string ip, JsonObject msg)
    {
        var h = new HostRecord
        {
            Owner = owner, Ip = ip,
            GameType = Str(msg, "gameType"), GameName = Str(msg, "gameName"), Comment = Str(msg, "comment"),
            Guid = Str(msg, "guid"), Port = Int(msg, "port"), PlayerLimit = Int(msg, "playerLimit"),
            ConnectedPlayers = Int(msg, "connectedPlayers"),
            PasswordProtected = msg["passwordProtected"] is JsonNode b && b.GetValueKind() == JsonValueKind.True,
        };
        if (h.GameName.Length == 0) return new JsonObject { ["op"] = "failed", ["reason"] = "RegistrationFailedGameName" };
        if (h.GameType.Length == 0) return new JsonObject { ["op"] = "failed", ["reason"] = "RegistrationFailedGameType" };
        lock (Gate)
        {
            int i = Hosts.FindIndex(x => x.Owner == owner);
            if (i >= 0)
            {
                Hosts[i] = h;
                Console.WriteLine($"[MasterServer] updated '{h.GameName}' ({h.GameType}) players {h.ConnectedPlayers}/{h.PlayerLimit}");
            }
            else
            {
                Hosts.Add(h);
                Console.WriteLine($"[MasterServer] registered '{h.GameName}' ({h.GameType}) at {h.Ip}:{h.Port}");
            }
        }
        return new JsonObject { ["op"] = "registered" };
    }

    static void Remove(object owner)
    {
        lock (Gate)
        {
            int i = Hosts.FindIndex(x => x.Owner == owner);
            if (i < 0) return;
            Console.WriteLine($"[MasterServer] removed '{Hosts[i].GameName}'");
            Hosts.RemoveAt(i);
        }
    }

    static JsonObject List(string gameType)
    {
        var hosts = new JsonArray();
        lock (Gate)
        {
            foreach (HostRecord h in Hosts)
            {
                if (h.GameType != gameType) continue;
                hosts.Add(new JsonObject
                {
                    ["gameType"] = h.GameType, ["gameName"] = h.GameName, ["comment"] = h.Comment,
                    ["ip"] = new JsonArray(h.Ip), ["port"] = h.Port, ["playerLimit"] = h.PlayerLimit,
                    ["connectedPlayers"] = h.ConnectedPlayers, ["passwordProtected"] = h.PasswordProtected,
                    ["guid"] = h.Guid,
                });
            }
        }
        return new JsonObject { ["op"] = "list", ["hosts"] = hosts };
    }

    static string Str(JsonObject msg, string key) =>
        msg[key] is JsonNode n && n.GetValueKind() == JsonValueKind.String ? n.GetValue<string>() : "";

    static int Int(JsonObject msg, string key) =>
        msg[key] is JsonNode n && n.GetValueKind() == JsonValueKind.Number ? n.GetValue<int>() : 0;
}
