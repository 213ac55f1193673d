// Stand-in for the Open.NAT library (UPnP / NAT-PMP port mapping on the router), which is not served. Only the types
// and members the program names. The router is a device that can't be had here (and no traffic may leave this machine):
// discovery finds the routers placed on the stand-in network (NatDiscoverer.PlaceDevice), none unless one is placed;
// StandInNatDevice is such a router, keeping its port mappings in memory.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Open.Nat
{
    [Flags]
    public enum PortMapper
    {
        Pmp = 1,
        Upnp = 2,
    }

    public enum Protocol
    {
        Tcp,
        Udp,
    }

    public class Mapping
    {
        public Mapping(Protocol protocol, int privatePort, int publicPort, int lifetime, string description)
        {
            Protocol = protocol;
            PrivatePort = privatePort;
            PublicPort = publicPort;
            Lifetime = lifetime;
            Description = description;
        }

        public Protocol Protocol { get; }
        public int PrivatePort { get; }
        public int PublicPort { get; }
        public int Lifetime { get; }
        public string Description { get; }
    }

    /// <summary>A router's refusal of a mapping, with its UPnP error code (718: the entry conflicts).</summary>
    public class MappingException : Exception
    {
        public MappingException(int errorCode, string message) : base(message)
        {
            ErrorCode = errorCode;
        }

        public int ErrorCode { get; }
    }

    /// <summary>A router found by NatDiscoverer.</summary>
    public abstract class NatDevice
    {
        public abstract Task CreatePortMapAsync(Mapping mapping);
        public abstract Task DeletePortMapAsync(Mapping mapping);
        public abstract Task<IEnumerable<Mapping>> GetAllMappingsAsync();
    }

    public class NatDiscoverer
    {
        public static readonly TraceSource TraceSource = new TraceSource("Open.NAT");
        private static readonly List<NatDevice> placed = new List<NatDevice>();

        /// <summary>Puts a router on the stand-in network, where discovery will find it (null takes them all away).</summary>
        public static void PlaceDevice(NatDevice device)
        {
            lock (placed)
            {
                if (device == null) placed.Clear(); else placed.Add(device);
            }
        }

        public Task<IEnumerable<NatDevice>> DiscoverDevicesAsync(PortMapper portMapper, CancellationTokenSource cancellationTokenSource)
        {
            NatDevice[] found;
            lock (placed) found = placed.ToArray();
            TraceSource.TraceEvent(TraceEventType.Information, 0, "Searching for " + portMapper + " devices: " + found.Length + " found.");
            return Task.FromResult<IEnumerable<NatDevice>>(found);
        }
    }

    /// <summary>
    /// A router of the stand-in network: a mapping is refused with 718 (ConflictInMappingEntry) while its public port and
    /// protocol are mapped already; a deletion removes the mapping of that public port and protocol.
    /// </summary>
    public class StandInNatDevice : NatDevice
    {
        private readonly List<Mapping> mappings = new List<Mapping>();

        public override Task CreatePortMapAsync(Mapping mapping)
        {
            lock (mappings)
            {
                if (mappings.Any(m => m.PublicPort == mapping.PublicPort && m.Protocol == mapping.Protocol))
                    return Task.FromException(new MappingException(718, "ConflictInMappingEntry"));
                mappings.Add(mapping);
            }
            return Task.CompletedTask;
        }

        public override Task DeletePortMapAsync(Mapping mapping)
        {
            lock (mappings) mappings.RemoveAll(m => m.PublicPort == mapping.PublicPort && m.Protocol == mapping.Protocol);
            return Task.CompletedTask;
        }

        public override Task<IEnumerable<Mapping>> GetAllMappingsAsync()
        {
            lock (mappings) return Task.FromResult<IEnumerable<Mapping>>(mappings.ToArray());
        }
    }
}
