// Stands in for the phone with the app installed: starts the app (and, with --with-server, the
// stand-in backend in the same process) and reads the user's touches and keys as commands from
// standard input, printing the screen after each.
//   FormsHost [--server URL] [--data DIR] [--with-server [PORT]] [--net wifi|cellular|none]
using System;
using System.IO;

namespace FormsHost
{
    static class Program
    {
        static void Main(string[] args)
        {
            string server = Environment.GetEnvironmentVariable("MASTERAPP_SERVER");
            string data = Environment.GetEnvironmentVariable("MASTERAPP_DATA") ?? Path.Combine(Path.GetTempPath(), "MasterApp");
            string net = "wifi";
            int backendPort = 0;
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--server": server = args[++i]; break;
                    case "--data": data = args[++i]; break;
                    case "--net": net = args[++i]; break;
                    case "--with-server":
                        backendPort = 8780;
                        if (i + 1 < args.Length && int.TryParse(args[i + 1], out int port))
                        {
                            backendPort = port;
                            i++;
                        }
                        break;
                    default:
                        Console.Error.WriteLine("usage: FormsHost [--server URL] [--data DIR] [--with-server [PORT]] [--net wifi|cellular|none]");
                        Environment.Exit(2);
                        break;
                }
            }
            WpServer.Server backend = null;
            if (backendPort > 0)
            {
                var started = WpServer.Server.Start(backendPort, Path.Combine(data, "server"));
                Console.WriteLine("[backend] web " + started.Url + ", FTP port " + started.FtpPort + ", data " + started.DataDir);
                server = started.Url;
                backend = started;
            }
            if (server == null)
            {
                Console.Error.WriteLine("FormsHost: the backend's address is missing (--server URL, MASTERAPP_SERVER or --with-server)");
                Environment.Exit(2);
            }
            var phone = new Phone();
            if (backend != null)
                backend.Offline = () => !phone.Online;
            phone.SetNet(net);
            phone.Start(server, data);
            Console.WriteLine(phone.Screen());
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                if (Console.IsInputRedirected)
                    Console.WriteLine("> " + line);
                Console.WriteLine(phone.Execute(line));
            }
            backend?.Dispose();
        }
    }
}
