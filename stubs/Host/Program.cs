// The headless host: WPF can't run here, so this console program does the WPF head's part (App.Main and MainWindow)
// and no more, with the same 002 classes, and takes the user's actions from standard input.
using System;
using System.IO;
using Headless;
using syrinex.logger;
using syrinex.platform;

namespace Syrinex.Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: Syrinex.Host <data-directory>   (the service's base URL comes from SYRINEX_SERVICE_URL)");
                return 2;
            }
            var platform = new HostPlatform(args[0]);
            PlatformSupport.Initialize(platform);
            Logger.Initialize(Logger.LogLevel.Info, Path.Combine(PlatformSupport.LocalAppDataFolder, "logs"));
            var session = new HostSession(HeadlessForms.Init(), platform);
            session.Launch();
            Console.Write(session.Screen());
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                var error = session.Execute(line);
                if (error != null) Console.WriteLine("! " + error);
                Console.Write(session.Screen());
            }
            return 0;
        }
    }
}
