// Stand-in for Mono.Nat 1.x (UPnP port mapping): NuGet serves only 3.x, whose API lacks these calls and whose discovery would reach the network's gateway; the router is a device we lack, so discovery finds one stand-in router that keeps its port mappings in memory.
using System;
using System.Collections.Generic;
using System.Net;

namespace Mono.Nat
{
	public enum Protocol { Tcp, Udp }

	public class Mapping
	{
		public Mapping(Protocol protocol, int privatePort, int publicPort)
		{
			Protocol = protocol;
			PrivatePort = privatePort;
			PublicPort = publicPort;
		}

		public Protocol Protocol { get; private set; }
		public int PrivatePort { get; private set; }
		public int PublicPort { get; private set; }
	}

	public interface INatDevice
	{
		void CreatePortMap(Mapping mapping);
		void DeletePortMap(Mapping mapping);
		Mapping GetSpecificMapping(Protocol protocol, int port);
		IPAddress GetExternalIP();
	}

	/// <summary>The one stand-in router: port mappings kept in memory, external address 127.0.0.1.</summary>
	public sealed class StandInRouter : INatDevice
	{
		public static readonly StandInRouter Instance = new StandInRouter();
		readonly List<Mapping> mappings = new List<Mapping>();

		public IEnumerable<Mapping> Mappings { get { lock (mappings) return mappings.ToArray(); } }

		public void CreatePortMap(Mapping mapping)
		{
			lock (mappings)
			{
				mappings.RemoveAll(m => m.Protocol == mapping.Protocol && m.PublicPort == mapping.PublicPort);
				mappings.Add(mapping);
			}
			Console.WriteLine("[Nat] mapped " + mapping.Protocol.ToString().ToUpperInvariant() + " " + mapping.PublicPort + " -> " + mapping.PrivatePort);
		}

		public void DeletePortMap(Mapping mapping)
		{
			lock (mappings) mappings.RemoveAll(m => m.Protocol == mapping.Protocol && m.PublicPort == mapping.PublicPort);
			Console.WriteLine("[Nat] unmapped " + mapping.Protocol.ToString().ToUpperInvariant() + " " + mapping.PublicPort);
		}

		/// <summary>The mapping of that public port, or one with PublicPort -1 when there is none.</summary>
		public Mapping GetSpecificMapping(Protocol protocol, int port)
		{
			lock (mappings)
				return mappings.Find(m => m.Protocol == protocol && m.PublicPort == port) ?? new Mapping(protocol, -1, -1);
		}

		public IPAddress GetExternalIP() { return IPAddress.Loopback; }

		public override string ToString() { return "stand-in UPnP router (external address 127.0.0.1)"; }
	}

	public class DeviceEventArgs : EventArgs
	{
		public DeviceEventArgs(INatDevice device) { Device = device; }
		public INatDevice Device { get; private set; }
	}

	public static class NatUtility
	{
		public static event EventHandler<DeviceEventArgs> DeviceFound;
		/// <summary>The stand-in router is never lost, so nothing is kept for this event.</summary>
		public static event EventHandler<DeviceEventArgs> DeviceLost { add { } remove { } }

		/// <summary>Finds the stand-in router at once: DeviceFound is raised for it before this returns.</summary>
		public static void StartDiscovery()
		{
			DeviceFound?.Invoke(null, new DeviceEventArgs(StandInRouter.Instance));
		}
	}
}
