// Stands in for the app's web site backend: `dotnet run --project stubs/WpServer -- <port> [dataDir]`.
using System;
using System.IO;
using System.Threading;

namespace WpServer
{
    static class Program
    {
        static void Main(string[] args)
        {
            int port = 0;
            if (args.Length < 1 || !int.TryParse(args[0], out port))
            {
                Console.Error.WriteLine("usage: WpServer <port> [dataDir]");
                Environment.Exit(2);
            }
            string dataDir = args.Length > 1 ? args[1] : Path.Combine(Path.GetTempPath(), "WpServer-" + port);
            using (Server server = Server.Start(port, dataDir))
            {
                Console.WriteLine("WpServer: web " + server.Url + ", FTP 127.0.0.1:" + server.FtpPort + ", data " + server.DataDir);
                var stop = new ManualResetEventSlim();
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
                AppDomain.CurrentDomain.ProcessExit += (s, e) => stop.Set();
                stop.Wait();
            }
        }
    }
}
