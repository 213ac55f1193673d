// Stand-in for the account service (see AccountServer.cs): the console program that serves it on 127.0.0.1.
using System;
using System.Threading;

namespace Syrinex.AccountServer
{
    /// <summary>Starts the account-server stand-in on 127.0.0.1 (port from the first argument, else a free one) until stopped.</summary>
    internal static class Program
    {
        private static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 0;
            using (var server = new AccountServer())
            {
                server.Start(port);
                Console.WriteLine("account-server stand-in listening on " + server.Url);
                var stop = new ManualResetEvent(false);
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
                stop.WaitOne();
            }
        }
    }
}
