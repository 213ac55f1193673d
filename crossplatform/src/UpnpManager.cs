/*
 * Keeps a TCP port mapping on NAT gateways in line with the configured listen port. RunRefreshLoop
 * blocks its calling thread for good: it maps once at start, then waits on an auto-reset event
 * that RequestRefresh and both change handlers set. Each pass reads the listen port and external
 * port, finds devices over NAT-PMP and UPnP within five seconds, and maps each one in turn.
 * WaitAndGetException turns blocking task waits into a returned exception. ForwardingOff removes
 * mappings by the description prefix that the mapping pass writes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Open.Nat;
using syrinex.logger;

class UpnpManager
{
    readonly DbBackedSettings settings_;
    readonly ListenPortFinder listenPortFinder_;
    /// <summary>
    /// Starts unsignalled. Several Set calls made before the next WaitOne give one wake only, and
    /// each wake resets it.
    /// </summary>
    readonly AutoResetEvent enableMappingEvent_ = new AutoResetEvent(false);

    internal UpnpManager(DbBackedSettings settings, ListenPortFinder listenPortFinder)
    {
        settings_ = settings;
        listenPortFinder_ = listenPortFinder;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal void RunRefreshLoop()
    {
        var logPrefix = syrinex.logger.Logger.GetLogPrefix();
        // The handlers only signal the event, so all mapping work stays on this loop's thread.
        listenPortFinder_.PortChanged += HandlePortChanged;
        settings_.NumberChanged += HandleNumberChanged;
        TraceListener listener = new LoggerTraceListener("upnp.log");
        listener.TraceOutputOptions = TraceOptions.None;
        // Clears the library's trace listeners and then adds the logger-backed one, so verbose
        // Open.Nat tracing goes only to "upnp.log".
        NatDiscoverer.TraceSource.Listeners.Clear();
        NatDiscoverer.TraceSource.Listeners.Add(listener);
        NatDiscoverer.TraceSource.Switch.Level = SourceLevels.Verbose;
        while (true)
        {
            try
            {
                // Any exception is logged and the loop goes on, so one failed pass does not end
                // the refresh thread.
                MapListeningPort(logPrefix);
            }
            catch (Exception e)
            {
                Logger.error(logPrefix, "MapListeningPort failed", e);
            }
            // A refresh asked for while a pass is running leaves the event set, so the next pass
            // starts at once and the change is not lost.
            enableMappingEvent_.WaitOne();
        }
    }

    void HandlePortChanged(object sender, EventArgs e)
    {
        RequestRefresh();
    }

    void HandleNumberChanged(object sender, EventArgs e)
    {
        RequestRefresh();
    }

    internal void RequestRefresh()
    {
        enableMappingEvent_.Set();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void MapListeningPort(string logPrefix)
    {
        var port = settings_.P2pIdBlockViewerServerPort;
        // A null port means nothing is mapped in this pass, and discovery is skipped.
        if(port == null)
        {
            Logger.Info3(logPrefix, "No port is listned.");
            return;
        }
        var listenPortValue = (int)port;
        var externalPortValue = LocalSettingsStore.GetListenPort();
        // For example, listen port 5000 and external port 6000 give
        // "UdpPortForwarder/p2pid_blockviewer/5000/6000". ForwardingOff matches this prefix.
        var desc = "UdpPortForwarder/p2pid_blockviewer/" + listenPortValue + "/"+externalPortValue;

        Logger.Info3(logPrefix, "Discover to NAT.");
        var discoverer = new NatDiscoverer();
        var cts = new CancellationTokenSource();
        // Bounds discovery to 5000 ms so that a network with no gateway does not hold the pass for
        // long.
        cts.CancelAfter(5000);

        var devices = new List<NatDevice>();
        Stopwatch sw = Stopwatch.StartNew();
        try
        {
            Logger.Info3(logPrefix, "Start.");
            var discoverTask = discoverer.DiscoverDevicesAsync(PortMapper.Pmp | PortMapper.Upnp, cts);
            Logger.Info3(logPrefix, "Wait.");
            // Blocks on the task. Any exception from this wait is caught below and ends the pass
            // with no mapping.
            devices = discoverTask.Result.ToList();
            Logger.Info3(logPrefix, "Discovered.");
        }
        catch(Exception e)
        {
            Logger.Info2(logPrefix, "Failed to discover : ", e);
            sw.Stop();
            return;
        }
        sw.Stop();
        Logger.Info3(logPrefix, $"NAT device count={devices.Count},Elapsed time={sw.ElapsedMilliseconds}");

        // An empty device list maps nothing. A failure on one device is logged and does not stop
        // the others.
        foreach(var device in devices)
        {
            Logger.Info3(logPrefix, $"[Start] protocol=tcp, desc={desc}, device={device}");
            var ex = CreatePortMapAndCheckConflict(logPrefix, device, listenPortValue, externalPortValue, desc);
            if(ex != null)
            {
                Logger.error(logPrefix, $"Failed to CreatePortMap listen port={listenPortValue} external port=+{externalPortValue}.", ex);
            }
            else
            {
                Logger.Info3(logPrefix, $"Success to CreatePortMap listen port={listenPortValue} external port=+{externalPortValue}.");
            }
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private Exception CreatePortMapAndCheckConflict(string logPrefix, NatDevice device, int listenPortValue, int externalPortValue, string desc)
    {
        // Maps external port to listen port for TCP, with lifetime 0 as given.
        var mapping = new Mapping(Protocol.Tcp, listenPortValue, externalPortValue, 0, desc);
        Logger.Info3(logPrefix, $"CreatePortMapAsync Start.");
        var task = device.CreatePortMapAsync(mapping);
        Logger.Info3(logPrefix, $"CreatePortMapAsync Wait.");
        var ex = WaitAndGetException(task);
        Logger.Info3(logPrefix, $"CreatePortMapAsync End. ex={ex}");
        var mappingEx = ex as MappingException;
        // Only a MappingException with error code 718, which the log line reports as an existing
        // entry, gets delete and retry. Any other error is returned unchanged.
        if(mappingEx != null && mappingEx.ErrorCode == 718)
        {
            Logger.Info3(logPrefix, $" Some entry(s) already exits.");
            var deleteMapTask = device.DeletePortMapAsync(mapping);
            Logger.Info3(logPrefix, $"DeletePortMapAsync Wait.");
            var deleteEx = WaitAndGetException(deleteMapTask);
            Logger.Info3(logPrefix, $"DeletePortMapAsync End.ex={deleteEx}");
            if(deleteEx != null)
            {
                Logger.error(logPrefix, $"DeletePortMapAsync failed.", deleteEx);
                // If the delete fails, the first mapping error is returned and no retry is made.
                return mappingEx;
            }

            Logger.Info3(logPrefix, $" Delete successfully completed.");
            Logger.Info3(logPrefix, $"CreatePortMapAsync Start.");
            task = device.CreatePortMapAsync(mapping);
            Logger.Info3(logPrefix, $"CreatePortMapAsync Wait.");
            ex = WaitAndGetException(task);
            Logger.Info3(logPrefix, $"CreatePortMapAsync End. ex={ex}");
            // The second create is final, with no further retries.
            return ex;
        }
        return ex;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private Exception WaitAndGetException(Task task)
    {
        Exception error = null;
        try
        {
            // Wait throws, most often an AggregateException, when the task faults or is cancelled.
            task.Wait();
        }
        catch(Exception e)
        {
            error = e;
        }
        if(error == null)
        {
            // These fallbacks catch a task that ended without success when Wait did not throw.
            error = task.Exception;
        }
        if(error == null)
        {
            var status = task.Status;
            if(status != TaskStatus.RanToCompletion)
            {
                error = new Exception("Task status : " + status.ToString());
            }
        }
        if(error == null)
        {
            return null;
        }
        // Returns the first inner MappingException so the caller can read its ErrorCode. Otherwise
        // the whole exception is returned.
        if(error != null && error is AggregateException)
        {
            var aex = (AggregateException)error;
            foreach(var innerEx in aex.InnerExceptions)
            {
                if(innerEx is Open.Nat.MappingException)
                {
                    return innerEx;
                }
            }
        }
        return error;
    }

    /// <summary>
    /// forwarding off
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void ForwardingOff()
    {
        // Uses the same five-second discovery, then lists each device's mappings with blocking
        // waits. Any failure goes to the caller.
        var discoverer = new NatDiscoverer();
        var cts = new CancellationTokenSource();
        cts.CancelAfter(5000);

        foreach(var device in discoverer.DiscoverDevicesAsync(PortMapper.Pmp | PortMapper.Upnp, cts).Result.ToList())
        {
            foreach(var mapping in device.GetAllMappingsAsync().Result)
            {
                // Skips mappings with no description, since they cannot carry the prefix.
                if(mapping.Description == null)
                {
                    continue;
                }
                if(mapping.Description.StartsWith("UdpPortForwarder/p2pid_blockviewer/"))
                {
                    device.DeletePortMapAsync(mapping).Wait();
                }
            }
        }
    }
}
