/*
 * Writes timestamped lines to two text files in a logs folder: a per-session file named from its
 * start time, and a shared error.txt. Initialize opens both for appending. Every write holds
 * writeLock and flushes at once. A level filter drops debug lines unless the level is Debug and
 * drops info lines only at Error level, while error lines always go to both files. Callers pass a
 * prefix from GetLogPrefix, which names the process and the current flow or thread.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using syrinex.util.common;

namespace syrinex.logger {
public class Logger {
    public enum LogLevel {
        Error=0, Info=1, Debug=2
    }

    /// <summary>
    /// One lock covers both writers, so lines never interleave, and error lines reach both files in
    /// the same order.
    /// </summary>
    private static object writeLock = new object();
    private static StreamWriter logWriter = null;
    private static StreamWriter errorLogWriter = null;
    /// <summary>
    /// Error=0 &lt; Info=1 &lt; Debug=2; each write method returns early when logLevel is below its
    /// own level.
    /// </summary>
    private static LogLevel logLevel = LogLevel.Info;

    private static string currentLogFileName = null;
    private static string processPrefix;
    public static void SetLogLevel(LogLevel level) {
        logLevel = level;
    }
    /// <summary>
    /// Must run before any write, because the write methods use logWriter without a null check. For
    /// 9:05:07, hhmmss is 90507 and "D6" pads it to "090507". yyyymmdd is 8 digits for a four-digit
    /// year, so session names sort chronologically.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void Initialize(LogLevel level, string logsDir) {
        logLevel = level;

        Directory.CreateDirectory(logsDir);

        var now = DateTime.Now;
        long yyyymmdd = now.Year * 10000 + now.Month * 100 + now.Day;

        long hhmmss = now.Hour * 10000 + now.Minute * 100 + now.Second;

        currentLogFileName = "lcf-" + yyyymmdd.ToString("D8") + "-" + hhmmss.ToString("D6") + ".txt";
        string logFilePath = Path.Combine(logsDir, currentLogFileName);
        string errorLogFileName = "error.txt";
        string errorLogFilePath = Path.Combine(logsDir, errorLogFileName);
        // Encoding.UTF8 is read-only, and setting its fallbacks throws, so a clone is changed
        // instead. Replacement fallbacks write unencodable text as replacement characters rather
        // than throwing.
        Encoding encoding = (Encoding)Encoding.UTF8.Clone();
        encoding.EncoderFallback = EncoderFallback.ReplacementFallback;
        encoding.DecoderFallback = DecoderFallback.ReplacementFallback;
        logWriter = new StreamWriter(logFilePath, true, encoding);
        errorLogWriter = new StreamWriter(errorLogFilePath, true, encoding);

        // The same header, local time then UTC in brackets, opens each session in both files and
        // marks where a run begins in the shared error.txt.
        string firstLine = "LFC " + now.ToString() + " [" + now.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss") + "]";
        logWriter.WriteLine(firstLine);
        logWriter.Flush();
        errorLogWriter.WriteLine(firstLine);
        errorLogWriter.Flush();

        DatabaseMigrator.RunIfNeeded();
    }

    internal static string GetCurrentLogFile() {
        return currentLogFileName;
    }

    internal static object extraLock = new object();
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static string GetProcessPrefix() {
        // Computed once and cached: "PID 123 " with a trailing space, or "PID [Unknown] " if the
        // process lookup throws.
        if (processPrefix == null) {
            try {
                Process proc = System.Diagnostics.Process.GetCurrentProcess();
                processPrefix = "PID " + proc.Id + " ";
            } catch (Exception) {
                processPrefix = "PID [Unknown] ";
            }
        }
        return processPrefix;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string GetLogPrefix() {
        string pidWithSpace = GetProcessPrefix();
        string flowNameWithSpace = ThreadUtils.CurrentFlowName.Value;
        // Without a flow name, the managed thread id stands in. Example: process 123 and thread 7
        // give " PID 123 TID 7 ".
        if (flowNameWithSpace == null || flowNameWithSpace.Length == 0) {
            flowNameWithSpace = "TID " + Thread.CurrentThread.ManagedThreadId;
        }

        // The outer spaces separate the prefix from the timestamp before it and the message after
        // it in each written line.
        return " " + pidWithSpace + flowNameWithSpace + " ";
    }


    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void debug(string logPrefix, string message) {
        if (logLevel < LogLevel.Debug) return;
        var msgBuilder = message;
        DateTime dt = DateTime.Now;
        string logLine = dt.ToString("HH:mm:ss.fff") + logPrefix + msgBuilder;
        lock (writeLock) {
            logWriter.WriteLine(logLine);
            logWriter.Flush();
        }
    }

    /// <summary>
    /// Func overloads call the getter only after the level check, so text for a filtered line is
    /// never built.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void debug(string logPrefix, Func<string> messageGetter) {
        if (logLevel < LogLevel.Debug) return;
        var msgBuilder = messageGetter();
        DateTime dt = DateTime.Now;
        string logLine = dt.ToString("HH:mm:ss.fff") + logPrefix + msgBuilder;
        lock (writeLock) {
            logWriter.WriteLine(logLine);
            logWriter.Flush();
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void debug(string logPrefix, string message, Exception ex) {
        if (logLevel < LogLevel.Debug) return;
        var msgBuilder = message + " " + ex;
        DateTime dt = DateTime.Now;
        string logLine = dt.ToString("HH:mm:ss.fff") + logPrefix + msgBuilder;
        lock (writeLock) {
            logWriter.WriteLine(logLine);
            logWriter.Flush();
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void debug(string logPrefix, Func<string> messageGetter, Exception ex) {
        if (logLevel < LogLevel.Debug) return;
        var msgBuilder = messageGetter() + " " + ex;
        DateTime dt = DateTime.Now;
        string logLine = dt.ToString("HH:mm:ss.fff") + logPrefix + msgBuilder;
        lock (writeLock) {
            logWriter.WriteLine(logLine);
            logWriter.Flush();
        }
    }

    /// <summary>
    /// Timestamps differ by overload: Info3 writes tenths of a second, Info5 hundredths, and Info2
    /// and Info4 milliseconds.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void Info3(string logPrefix, string message) {
        if (logLevel < LogLevel.Info) return;
        var msgBuilder = message;
        DateTime dt = DateTime.Now;
        string logLine = dt.ToString("HH:mm:ss.f") + logPrefix + msgBuilder;
        lock (writeLock) {
            logWriter.WriteLine(logLine);
            logWriter.Flush();
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void Info5(string logPrefix, Func<string> messageGetter) {
        if (logLevel < LogLevel.Info) return;
        var msgBuilder = messageGetter();
        DateTime dt = DateTime.Now;
        string logLine = dt.ToString("HH:mm:ss.ff") + logPrefix + msgBuilder;
        lock (writeLock) {
            logWriter.WriteLine(logLine);
            logWriter.Flush();
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void Info2(string logPrefix, string message, Exception ex) {
        if (logLevel < LogLevel.Info) return;
        var msgBuilder = message + " " + ex;
        DateTime dt = DateTime.Now;
        string logLine = dt.ToString("HH:mm:ss.fff") + logPrefix + msgBuilder;
        lock (writeLock) {
            logWriter.WriteLine(logLine);
            logWriter.Flush();
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void Info4(string logPrefix, Func<string> messageGetter, Exception ex) {
        if (logLevel < LogLevel.Info) return;
        var msgBuilder = messageGetter() + " " + ex;
        DateTime dt = DateTime.Now;
        string logLine = dt.ToString("HH:mm:ss.fff") + logPrefix + msgBuilder;
        lock (writeLock) {
            logWriter.WriteLine(logLine);
            logWriter.Flush();
        }
    }

    /// <summary>
    /// No level check, so error lines are always written: to error.txt when it is open, then to the
    /// session log. This overload stamps whole seconds only.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void error(string logPrefix, string message) {
        var msgBuilder = message;
        DateTime dt = DateTime.Now;
        string logLine = dt.ToString("HH:mm:ss") + logPrefix + msgBuilder;
        lock (writeLock) {
            if (errorLogWriter != null) {
                errorLogWriter.WriteLine(logLine);
                errorLogWriter.Flush();
            }
            logWriter.WriteLine(logLine);
            logWriter.Flush();
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void error(string logPrefix, Func<string> messageGetter) {
        var msgBuilder = messageGetter();
        DateTime dt = DateTime.Now;
        string logLine = dt.ToString("HH:mm:ss.fff") + logPrefix + msgBuilder;
        lock (writeLock) {
            if (errorLogWriter != null) {
                errorLogWriter.WriteLine(logLine);
                errorLogWriter.Flush();
            }
            logWriter.WriteLine(logLine);
            logWriter.Flush();
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void error(string logPrefix, string message, Exception ex) {
        var msgBuilder = message + " " + ex;
        DateTime dt = DateTime.Now;
        string logLine = dt.ToString("HH:mm:ss.fff") + logPrefix + msgBuilder;
        lock (writeLock) {
            if (errorLogWriter != null) {
                errorLogWriter.WriteLine(logLine);
                errorLogWriter.Flush();
            }
            logWriter.WriteLine(logLine);
            logWriter.Flush();
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void error(string logPrefix, Func<string> messageGetter, Exception ex) {
        var msgBuilder = messageGetter() + " " + ex;
        DateTime dt = DateTime.Now;
        string logLine = dt.ToString("HH:mm:ss.f") + logPrefix + msgBuilder;
        lock (writeLock) {
            if (errorLogWriter != null) {
                errorLogWriter.WriteLine(logLine);
                errorLogWriter.Flush();
            }
            logWriter.WriteLine(logLine);
            logWriter.Flush();
        }
    }

    /// <summary>
    /// Recursively renders "Type: message" followed by any causes. A single cause gives " (Inner
    /// cause: ...), ", and several causes are numbered "[i]/ ... / ". For an AggregateException,
    /// InnerException is the first of InnerExceptions, so that cause is listed twice.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static string DescribeException(Exception ex) {
        List<Exception> innerExceptions = new List<Exception>();
        if (ex.InnerException != null) {
            innerExceptions.Add(ex.InnerException);
        }
        if (ex is AggregateException aggregateException) {
            var aggregatedExceptions = aggregateException.InnerExceptions;
            if (aggregatedExceptions != null) {
                innerExceptions.AddRange(aggregatedExceptions);
            }
        }

        StringBuilder sb = new StringBuilder(250);
        sb.Append(ex.GetType().Name).Append(": ").Append(ex.Message);

        if (innerExceptions.Count == 0) {
            return sb.ToString();
        } else if (innerExceptions.Count == 1) {
            var innerExceptionText = DescribeException(innerExceptions[0]);
            sb.Append(" (Inner cause: ").Append(innerExceptionText).Append("), ");
            return sb.ToString();
        } else {
            sb.Append(" (Having ").Append(innerExceptions.Count).Append(" inner exceptions: ");
            for (var i = 0; i < innerExceptions.Count; i++) {
                var innerExceptionText = DescribeException(innerExceptions[i]);
                sb.Append("[").Append(i).Append("]/ ").Append(innerExceptionText).Append(" / ");
            }
            // Drops the trailing space of the final " / " before closing, so two causes end as
            // "... / )".
            sb.Length -= 1;
            sb.Append(" )");
            return sb.ToString();
        }
    }
    }
}
