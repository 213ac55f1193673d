// Stand-in for the Open.NAT library (UPnP / NAT-PMP port mapping on the router), which is not served. Only the types
// and members the program names. The router is a device that can't be had here (and no traffic may leave this machine),
// so discovery finds no device: it says so on the trace source and returns an empty list.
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

        public Task<IEnumerable<NatDevice>> DiscoverDevicesAsync(PortMapper portMapper, CancellationTokenSource cancellationTokenSource)
        {
            TraceSource.TraceEvent(TraceEventType.Information, 0, "Searching for " + portMapper + " devices: none can be reached here.");
            return Task.FromResult(Enumerable.Empty<NatDevice>());
        }
    }
}
