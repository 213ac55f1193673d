/*
 * Starts threads that run a delegate with up to seven stored arguments, and handles exceptions by
 * writing them to the log, building message text and passing them to a handler the application
 * registers. Each StartBackgroundThread or StartThread overload stores the delegate and its
 * arguments in a small runner object, and that object's Run method becomes the thread's entry
 * point. Background runners also put the thread name into CurrentFlowName before the work starts.
 * When the work throws, the runner logs the exception and then calls ReportApplicationError, which
 * forwards it to the handler set through SetApplicationErrorHandler, if there is one.
 * WriteToLogUnhandledException and UnhandledExceptionMessageBoxText are separate helpers that log
 * an exception and build a message string from it.
 */
using syrinex.logger;
using System;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading;

namespace syrinex.util.common
{

    /// <summary>
    /// Static, so the registered handler and CurrentFlowName are shared by every caller in the
    /// process.
    /// </summary>
    public static class ThreadUtils
    {

        /// <summary>
        /// Each execution flow sees its own value, and the value is null until something sets it.
        /// The background runners set it on their own thread, so the starting thread's value stays
        /// unchanged.
        /// </summary>
        public static readonly AsyncLocal<string> CurrentFlowName = new AsyncLocal<string>();

        /// <summary>
        /// Stays null until SetApplicationErrorHandler is called. While it is null,
        /// ReportApplicationError still builds its arguments but passes them to nothing.
        /// </summary>
        private static IApplicationErrorHandler applicationErrorHandler = null; // application error handler

        /// <summary>
        /// A later call replaces the earlier handler. Passing null turns reporting off again.
        /// </summary>
        public static void SetApplicationErrorHandler(IApplicationErrorHandler errorHandler)
        {
            applicationErrorHandler = errorHandler;
        }

        /// <summary>
        /// NoInlining keeps this method as its own frame in stack traces instead of merging it into
        /// the runner that calls it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ReportApplicationError(Exception exception)
        {
            // Holds the full text of the exception unless the HTTP branch below replaces it.
            string details = exception.ToString();
            string firstHeaderValue = null;
            string secondHeaderValue = null;
            // Only a WebException can supply response headers. For any other exception, both
            // header values stay null.
            WebException webException = exception as WebException;
            if (webException != null)
            {
                // A using statement accepts a null Response and simply skips Dispose. Disposing
                // here also closes the response object that the exception still refers to.
                using (WebResponse response = webException.Response)
                {
                    // A null response or a non-HTTP WebResponse reaches the check below as null.
                    HttpWebResponse httpResponse = response as HttpWebResponse;
                    if (httpResponse != null)
                    {
                        // The headers are read inside the using block, before the response is
                        // disposed. ServiceConstants.ConfigFileName is used as the header name.
                        firstHeaderValue = httpResponse.GetResponseHeader(global::ServiceConstants.ConfigFileName);
                        secondHeaderValue = httpResponse.GetResponseHeader(global::Module.u<string>(1388053273));
                        // When there is an HTTP response, details becomes the string from
                        // Module.ac, so exception.ToString() is not passed on in that case.
                        details = global::Module.ac<string>(1310424388);
                    }
                }
            }
            // The null-conditional call makes reporting a no-op when no handler is registered. An
            // exception thrown by the handler propagates to whoever called this method.
            applicationErrorHandler?.OnApplicationError(details, firstHeaderValue, secondHeaderValue);
        }

        /// <summary>
        /// Returns true only when Logger.error finished without throwing. A caller can pass the
        /// negated result as logFailed to UnhandledExceptionMessageBoxText, so the full exception
        /// text is added only when it could not be logged.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Boolean WriteToLogUnhandledException(Exception ex)
        {
            String msgPrefix = null;
            try
            {
                // Getting the prefix is guarded separately, so a failure here still lets the log
                // write below go ahead.
                msgPrefix = Logger.GetLogPrefix();
            }
            catch (Exception)
            {
                // Fallback prefix used when Logger.GetLogPrefix throws.
                msgPrefix = global::Module.ae<string>(-306529108);
            }
            try
            {
                // Any exception from the logger is swallowed and reported as false, so this method
                // never throws because of logging.
                Logger.error(msgPrefix, global::Module.t<string>(853871418), ex);
                return true;
            }
            catch (Exception)
            {
                // Nothing to do. Application displays the exception message
                return false;
            }
        }

        /// <summary>
        /// ex must not be null: ex.Message is read outside any try block. The result is built in a
        /// fixed order: date part, a separator, the message, the inner message, and finally the
        /// full exception text when logFailed is true.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static String UnhandledExceptionMessageBoxText(Exception ex, Boolean logFailed)
        {
            // Starts empty and grows by concatenation, so every part that fails is just left out.
            String requestingMsg = "";
            try
            {
                // The current local time is formatted with the format string from Module.r,
                // followed by a separator. If formatting throws, for example a FormatException for
                // a bad format string, the result starts at the next part instead.
                requestingMsg += DateTime.Now.ToString(global::Module.r<string>(1462947589)) + global::Module.v<string>(494544925);
            }
            catch (Exception)
            {
                // Nothing todo, it just prints the date
            }
            requestingMsg += global::Module.v<string>(-899462025);
            // Example: if ex.Message is "A", the text gains the Module.ac prefix, then "A", then
            // the Module.ac suffix.
            if (ex.Message != null)
            {
                requestingMsg = $"{requestingMsg}{(global::Module.ac<string>(-696855372))}{ex.Message}{(global::Module.ac<string>(-1525024378))}";
            }
            // The inner message is added only when an inner exception exists, is not ex itself and
            // has a message. The self-reference check keeps the same message from appearing twice.
            // Example: with an inner message "B", "B" follows the outer part, wrapped in the
            // Module.z and Module.q strings.
            if ((ex.InnerException != null) && (ex.InnerException != ex) && (ex.InnerException.Message != null))
            {
                requestingMsg = $"{requestingMsg}{(global::Module.z<string>(2010329120))}{ex.InnerException.Message}{(global::Module.q<string>(37259553))}";
            }
            // When logFailed is true, the full exception text goes into the message, so the
            // details are not lost even though they never reached the log.
            if (logFailed)
            {
                requestingMsg += global::Module.t<string>(1948111810);
                try
                {
                    // Exception.ToString() includes the type, message, stack trace and inner
                    // exceptions. It is guarded in case overridden members throw; if it does, the
                    // text ends after the Module.t string.
                    requestingMsg += ex.ToString();
                }
                catch (Exception)
                {
                    // Nothing to do. Application displays the exception message
                }
            }
            return requestingMsg;
        }

        /// <summary>
        /// Background threads do not keep the process alive, so the work can be cut off when the
        /// last foreground thread ends. name is used both as Thread.Name and as the flow name. The
        /// thread is already started when it is returned, and Work may begin before this method
        /// returns.
        /// </summary>
        internal static Thread StartBackgroundThread(string name, Action action)
        {
            // Run is converted to a ThreadStart delegate bound to the runner instance. That keeps
            // the runner, and the work and arguments it holds, alive for as long as the thread
            // runs.
            Thread thread = new Thread(new ThreadStart(new ThreadUtils.NamedFlowRunner0()
            {
                FlowName = name,
                Work = action
            }.Run));
            thread.IsBackground = true;
            // Thread.Name can be assigned only once, so it is set here, before Start, and callers
            // must not rename the returned thread.
            thread.Name = name;
            thread.Start();
            return thread;
        }

        /// <summary>
        /// Same as the parameterless overload; arg0 is stored now and passed to action when the
        /// thread runs. For reference types, the thread gets the same object the caller holds, not
        /// a copy.
        /// </summary>
        internal static Thread StartBackgroundThread<T0>(string name, Action<T0> action, T0 arg0)
        {
            Thread thread = new Thread(new ThreadStart(new ThreadUtils.NamedFlowRunner1<T0>()
            {
                FlowName = name,
                Work = action,
                Arg0 = arg0
            }.Run));
            thread.IsBackground = true;
            thread.Name = name;
            thread.Start();
            return thread;
        }

        /// <summary>
        /// The overloads from here to seven arguments follow the same pattern, each with the
        /// matching NamedFlowRunner.
        /// </summary>
        internal static Thread StartBackgroundThread<T0, T1>(string name, Action<T0, T1> action, T0 arg0, T1 arg1)
        {
            Thread thread = new Thread(new ThreadStart(new ThreadUtils.NamedFlowRunner2<T0, T1>()
            {
                FlowName = name,
                Work = action,
                Arg0 = arg0,
                Arg1 = arg1
            }.Run));
            thread.IsBackground = true;
            thread.Name = name;
            thread.Start();
            return thread;
        }

        internal static Thread StartBackgroundThread<T0, T1, T2>(string name, Action<T0, T1, T2> action, T0 arg0, T1 arg1, T2 arg2)
        {
            Thread thread = new Thread(new ThreadStart(new ThreadUtils.NamedFlowRunner3<T0, T1, T2>()
            {
                FlowName = name,
                Work = action,
                Arg0 = arg0,
                Arg1 = arg1,
                Arg2 = arg2
            }.Run));
            thread.IsBackground = true;
            thread.Name = name;
            thread.Start();
            return thread;
        }

        internal static Thread StartBackgroundThread<T0, T1, T2, T3>(string name, Action<T0, T1, T2, T3> action, T0 arg0, T1 arg1, T2 arg2, T3 arg3)
        {
            Thread thread = new Thread(new ThreadStart(new ThreadUtils.NamedFlowRunner4<T0, T1, T2, T3>()
            {
                FlowName = name,
                Work = action,
                Arg0 = arg0,
                Arg1 = arg1,
                Arg2 = arg2,
                Arg3 = arg3
            }.Run));
            thread.IsBackground = true;
            thread.Name = name;
            thread.Start();
            return thread;
        }

        internal static Thread StartBackgroundThread<T0, T1, T2, T3, T4>(string name, Action<T0, T1, T2, T3, T4> action, T0 arg0, T1 arg1, T2 arg2, T3 arg3, T4 arg4)
        {
            Thread thread = new Thread(new ThreadStart(new ThreadUtils.NamedFlowRunner5<T0, T1, T2, T3, T4>()
            {
                FlowName = name,
                Work = action,
                Arg0 = arg0,
                Arg1 = arg1,
                Arg2 = arg2,
                Arg3 = arg3,
                Arg4 = arg4
            }.Run));
            thread.IsBackground = true;
            thread.Name = name;
            thread.Start();
            return thread;
        }

        internal static Thread StartBackgroundThread<T0, T1, T2, T3, T4, T5>(string name, Action<T0, T1, T2, T3, T4, T5> action, T0 arg0, T1 arg1, T2 arg2, T3 arg3, T4 arg4, T5 arg5)
        {
            Thread thread = new Thread(new ThreadStart(new ThreadUtils.NamedFlowRunner6<T0, T1, T2, T3, T4, T5>()
            {
                FlowName = name,
                Work = action,
                Arg0 = arg0,
                Arg1 = arg1,
                Arg2 = arg2,
                Arg3 = arg3,
                Arg4 = arg4,
                Arg5 = arg5
            }.Run));
            thread.IsBackground = true;
            thread.Name = name;
            thread.Start();
            return thread;
        }

        internal static Thread StartBackgroundThread<T0, T1, T2, T3, T4, T5, T6>(string name, Action<T0, T1, T2, T3, T4, T5, T6> action, T0 arg0, T1 arg1, T2 arg2, T3 arg3, T4 arg4, T5 arg5, T6 arg6)
        {
            Thread thread = new Thread(new ThreadStart(new ThreadUtils.NamedFlowRunner7<T0, T1, T2, T3, T4, T5, T6>()
            {
                FlowName = name,
                Work = action,
                Arg0 = arg0,
                Arg1 = arg1,
                Arg2 = arg2,
                Arg3 = arg3,
                Arg4 = arg4,
                Arg5 = arg5,
                Arg6 = arg6
            }.Run));
            thread.IsBackground = true;
            thread.Name = name;
            thread.Start();
            return thread;
        }

        /// <summary>
        /// Leaves IsBackground at its default of false, so the process keeps running until action
        /// returns. name is used only as Thread.Name; CurrentFlowName is not set for these threads.
        /// </summary>
        internal static Thread StartThread(string name, Action action)
        {
            Thread thread = new Thread(new ThreadStart(new ThreadUtils.UnnamedFlowRunner0()
            {
                Work = action
            }.Run));
            thread.Name = name;
            thread.Start();
            return thread;
        }

        /// <summary>
        /// The overloads up to four arguments follow the same pattern, each with the matching
        /// UnnamedFlowRunner.
        /// </summary>
        internal static Thread StartThread<T0>(string name, Action<T0> action, T0 arg0)
        {
            Thread thread = new Thread(new ThreadStart(new ThreadUtils.UnnamedFlowRunner1<T0>()
            {
                Work = action,
                Arg0 = arg0
            }.Run));
            thread.Name = name;
            thread.Start();
            return thread;
        }

        internal static Thread StartThread<T0, T1>(string name, Action<T0, T1> action, T0 arg0, T1 arg1)
        {
            Thread thread = new Thread(new ThreadStart(new ThreadUtils.UnnamedFlowRunner2<T0, T1>()
            {
                Work = action,
                Arg0 = arg0,
                Arg1 = arg1
            }.Run));
            thread.Name = name;
            thread.Start();
            return thread;
        }

        internal static Thread StartThread<T0, T1, T2>(string name, Action<T0, T1, T2> action, T0 arg0, T1 arg1, T2 arg2)
        {
            Thread thread = new Thread(new ThreadStart(new ThreadUtils.UnnamedFlowRunner3<T0, T1, T2>()
            {
                Work = action,
                Arg0 = arg0,
                Arg1 = arg1,
                Arg2 = arg2
            }.Run));
            thread.Name = name;
            thread.Start();
            return thread;
        }

        internal static Thread StartThread<T0, T1, T2, T3>(string name, Action<T0, T1, T2, T3> action, T0 arg0, T1 arg1, T2 arg2, T3 arg3)
        {
            Thread thread = new Thread(new ThreadStart(new ThreadUtils.UnnamedFlowRunner4<T0, T1, T2, T3>()
            {
                Work = action,
                Arg0 = arg0,
                Arg1 = arg1,
                Arg2 = arg2,
                Arg3 = arg3
            }.Run));
            thread.Name = name;
            thread.Start();
            return thread;
        }

        /// <summary>
        /// Runner for a parameterless action with a flow name. Run is the whole body of the thread,
        /// and catching here turns an exception from Work into a log entry and a report instead of
        /// an unhandled exception on the thread.
        /// </summary>
        private sealed class NamedFlowRunner0
        {
            public string FlowName;
            public Action Work;

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal void Run()
            {
                try
                {
                    // Set before Work runs, so code inside Work and async continuations it starts
                    // read FlowName from CurrentFlowName.
                    CurrentFlowName.Value = FlowName;
                    // A null Work throws a NullReferenceException here, which the catch below logs
                    // and reports like any other failure.
                    Work.Invoke();
                }
                catch (Exception ex)
                {
                    // Logging comes before ReportApplicationError, so the entry is written even if
                    // the handler throws.
                    Logger.error(Logger.GetLogPrefix(), global::Module.t<string>(1414657326), ex);
                    ReportApplicationError(ex);
                }
            }
        }

        /// <summary>
        /// Same pattern as NamedFlowRunner0 with one argument; Arg0 is fixed when the thread is
        /// created.
        /// </summary>
        private sealed class NamedFlowRunner1<T0>
        {
            public string FlowName;
            public Action<T0> Work;
            public T0 Arg0;

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal void Run()
            {
                try
                {
                    CurrentFlowName.Value = FlowName;
                    Work.Invoke(Arg0);
                }
                catch (Exception ex)
                {
                    Logger.error(Logger.GetLogPrefix(), global::Module.ab<string>(-1702905220), ex);
                    ReportApplicationError(ex);
                }
            }
        }

        /// <summary>
        /// The catch here and the one in NamedFlowRunner4 pass the same Module.r value to the log.
        /// </summary>
        private sealed class NamedFlowRunner2<T0, T1>
        {
            public string FlowName;
            public Action<T0, T1> Work;
            public T0 Arg0;
            public T1 Arg1;

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal void Run()
            {
                try
                {
                    CurrentFlowName.Value = FlowName;
                    Work.Invoke(Arg0, Arg1);
                }
                catch (Exception ex)
                {
                    Logger.error(Logger.GetLogPrefix(), global::Module.r<string>(-931411758), ex);
                    ReportApplicationError(ex);
                }
            }
        }

        private sealed class NamedFlowRunner3<T0, T1, T2>
        {
            public string FlowName;
            public Action<T0, T1, T2> Work;
            public T0 Arg0;
            public T1 Arg1;
            public T2 Arg2;

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal void Run()
            {
                try
                {
                    CurrentFlowName.Value = FlowName;
                    Work.Invoke(Arg0, Arg1, Arg2);
                }
                catch (Exception ex)
                {
                    Logger.error(Logger.GetLogPrefix(), global::Module.ad<string>(-571030629), ex);
                    ReportApplicationError(ex);
                }
            }
        }

        private sealed class NamedFlowRunner4<T0, T1, T2, T3>
        {
            public string FlowName;
            public Action<T0, T1, T2, T3> Work;
            public T0 Arg0;
            public T1 Arg1;
            public T2 Arg2;
            public T3 Arg3;

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal void Run()
            {
                try
                {
                    CurrentFlowName.Value = FlowName;
                    Work.Invoke(Arg0, Arg1, Arg2, Arg3);
                }
                catch (Exception ex)
                {
                    Logger.error(Logger.GetLogPrefix(), global::Module.r<string>(-931411758), ex);
                    ReportApplicationError(ex);
                }
            }
        }

        /// <summary>
        /// From here on, the catch in NamedFlowRunner5, NamedFlowRunner7 and UnnamedFlowRunner0
        /// passes the same Module.z value to the log.
        /// </summary>
        private sealed class NamedFlowRunner5<T0, T1, T2, T3, T4>
        {
            public string FlowName;
            public Action<T0, T1, T2, T3, T4> Work;
            public T0 Arg0;
            public T1 Arg1;
            public T2 Arg2;
            public T3 Arg3;
            public T4 Arg4;

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal void Run()
            {
                try
                {
                    CurrentFlowName.Value = FlowName;
                    Work.Invoke(Arg0, Arg1, Arg2, Arg3, Arg4);
                }
                catch (Exception ex)
                {
                    Logger.error(Logger.GetLogPrefix(), global::Module.z<string>(1618134032), ex);
                    ReportApplicationError(ex);
                }
            }
        }

        private sealed class NamedFlowRunner6<T0, T1, T2, T3, T4, T5>
        {
            public string FlowName;
            public Action<T0, T1, T2, T3, T4, T5> Work;
            public T0 Arg0;
            public T1 Arg1;
            public T2 Arg2;
            public T3 Arg3;
            public T4 Arg4;
            public T5 Arg5;

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal void Run()
            {
                try
                {
                    CurrentFlowName.Value = FlowName;
                    Work.Invoke(Arg0, Arg1, Arg2, Arg3, Arg4, Arg5);
                }
                catch (Exception ex)
                {
                    Logger.error(Logger.GetLogPrefix(), global::Module.ac<string>(1508261104), ex);
                    ReportApplicationError(ex);
                }
            }
        }

        private sealed class NamedFlowRunner7<T0, T1, T2, T3, T4, T5, T6>
        {
            public string FlowName;
            public Action<T0, T1, T2, T3, T4, T5, T6> Work;
            public T0 Arg0;
            public T1 Arg1;
            public T2 Arg2;
            public T3 Arg3;
            public T4 Arg4;
            public T5 Arg5;
            public T6 Arg6;

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal void Run()
            {
                try
                {
                    CurrentFlowName.Value = FlowName;
                    Work.Invoke(Arg0, Arg1, Arg2, Arg3, Arg4, Arg5, Arg6);
                }
                catch (Exception ex)
                {
                    Logger.error(Logger.GetLogPrefix(), global::Module.z<string>(1618134032), ex);
                    ReportApplicationError(ex);
                }
            }
        }

        /// <summary>
        /// Runners without a flow name never write CurrentFlowName. Work therefore sees whatever
        /// value flowed in from the thread that called Start, or null if none did.
        /// </summary>
        private sealed class UnnamedFlowRunner0
        {
            public Action Work;

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal void Run()
            {
                try
                {
                    // A failure here follows the same path as in the named runners: log first,
                    // then report.
                    Work.Invoke();
                }
                catch (Exception ex)
                {
                    Logger.error(Logger.GetLogPrefix(), global::Module.z<string>(1618134032), ex);
                    ReportApplicationError(ex);
                }
            }
        }

        /// <summary>
        /// Same as UnnamedFlowRunner0 with one stored argument.
        /// </summary>
        private sealed class UnnamedFlowRunner1<T0>
        {
            public Action<T0> Work;
            public T0 Arg0;

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal void Run()
            {
                try
                {
                    Work.Invoke(Arg0);
                }
                catch (Exception ex)
                {
                    Logger.error(Logger.GetLogPrefix(), global::Module.w<string>(1298678694), ex);
                    ReportApplicationError(ex);
                }
            }
        }

        private sealed class UnnamedFlowRunner2<T0, T1>
        {
            public Action<T0, T1> Work;
            public T0 Arg0;
            public T1 Arg1;

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal void Run()
            {
                try
                {
                    Work.Invoke(Arg0, Arg1);
                }
                catch (Exception ex)
                {
                    Logger.error(Logger.GetLogPrefix(), global::Module.v<string>(-1577140701), ex);
                    ReportApplicationError(ex);
                }
            }
        }

        private sealed class UnnamedFlowRunner3<T0, T1, T2>
        {
            public Action<T0, T1, T2> Work;
            public T0 Arg0;
            public T1 Arg1;
            public T2 Arg2;

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal void Run()
            {
                try
                {
                    Work.Invoke(Arg0, Arg1, Arg2);
                }
                catch (Exception ex)
                {
                    Logger.error(Logger.GetLogPrefix(), global::Module.q<string>(-753995489), ex);
                    ReportApplicationError(ex);
                }
            }
        }

        /// <summary>
        /// Largest unnamed runner; StartThread has no overload beyond four arguments.
        /// </summary>
        private sealed class UnnamedFlowRunner4<T0, T1, T2, T3>
        {
            public Action<T0, T1, T2, T3> Work;
            public T0 Arg0;
            public T1 Arg1;
            public T2 Arg2;
            public T3 Arg3;

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal void Run()
            {
                try
                {
                    // All four arguments are read from fields set before Start, so changing them
                    // after the thread starts has no effect on this call.
                    Work.Invoke(Arg0, Arg1, Arg2, Arg3);
                }
                catch (Exception ex)
                {
                    Logger.error(Logger.GetLogPrefix(), global::Module.aa<string>(711246357), ex);
                    ReportApplicationError(ex);
                }
            }
        }
    }
}
