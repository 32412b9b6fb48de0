// Stands in for the app's web site backend: one process on loopback with the REST endpoints and web
// pages on <port> and the FTP server on <port>+1, all over one data folder.
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace WpServer
{
    public sealed class Server : IDisposable
    {
        WebApplication web;
        Ftp ftp;

        public string Url { get; private set; }
        public int FtpPort { get; private set; }
        public string DataDir { get; private set; }

        // Whether the app's phone has no network now (FormsHost's `net none`): its HTTP requests and
        // FTP commands are then cut off, as they fail on a phone without network.
        public Func<bool> Offline = () => false;

        public static Server Start(int port, string dataDir)
        {
            return StartAsync(port, dataDir).GetAwaiter().GetResult();
        }

        static async Task<Server> StartAsync(int port, string dataDir)
        {
            var server = new Server { Url = "http://127.0.0.1:" + port, FtpPort = port + 1, DataDir = Path.GetFullPath(dataDir) };
            var store = new Store(server.DataDir);

            var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
            builder.Logging.ClearProviders();
            builder.Services.AddSingleton<IHostLifetime, NoSignals>();
            builder.WebHost.UseUrls(server.Url);
            server.web = builder.Build();
            server.web.Use((context, next) =>
            {
                if (!server.Offline())
                    return next(context);
                context.Abort();
                return Task.CompletedTask;
            });
            server.web.UseStaticFiles(new StaticFileOptions { FileProvider = new PhysicalFileProvider(store.WebRoot), ServeUnknownFileTypes = true });
            Api.Map(server.web, store);
            Pages.Map(server.web, store);
            await server.web.StartAsync();

            server.ftp = new Ftp();
            var ftpLogin = store.Db["ftp"];
            await server.ftp.StartAsync(store.FtpRoot, server.FtpPort, (string)ftpLogin["user"], (string)ftpLogin["password"], () => server.Offline());
            return server;
        }

        // The process that holds the server (Program, FormsHost, tests) handles Ctrl+C and SIGTERM itself.
        class NoSignals : IHostLifetime
        {
            public Task WaitForStartAsync(CancellationToken token) => Task.CompletedTask;

            public Task StopAsync(CancellationToken token) => Task.CompletedTask;
        }

        async Task StopAsync()
        {
            await ftp.StopAsync();
            await web.StopAsync();
            await web.DisposeAsync();
        }

        public void Dispose()
        {
            StopAsync().GetAwaiter().GetResult();
        }
    }
}
