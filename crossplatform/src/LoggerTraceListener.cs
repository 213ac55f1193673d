using System;
using System.Diagnostics;
using System.IO;
using syrinex.platform;

/// <summary>A trace listener that appends each line, with its time, to a file of its name in the logs folder.</summary>
internal class LoggerTraceListener : TraceListener
{
    private readonly string path;
    private readonly object gate = new object();

    internal LoggerTraceListener(string fileName) : base(fileName)
    {
        path = Path.Combine(PlatformSupport.LocalAppDataFolder, "logs", fileName);
    }

    public override void Write(string message)
    {
        lock (gate)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.AppendAllText(path, message);
        }
    }

    public override void WriteLine(string message) => Write(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff ") + message + Environment.NewLine);
}
