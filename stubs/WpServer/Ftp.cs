// Stands in for the app's web site backend: the FTP server over the data folder's ftp/ tree,
// one login (the seed's ftp user and password); while the app's phone is offline, a command drops
// its connection.
using System;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;
using FubarDev.FtpServer;
using FubarDev.FtpServer.AccountManagement;
using FubarDev.FtpServer.FileSystem.DotNet;
using FubarDev.FtpServer.ServerCommands;
using Microsoft.Extensions.DependencyInjection;

namespace WpServer
{
    class Ftp
    {
        ServiceProvider provider;
        IFtpServerHost host;

        public async Task StartAsync(string root, int port, string user, string password, Func<bool> offline)
        {
            var services = new ServiceCollection();
            services.Configure<DotNetFileSystemOptions>(o => o.RootPath = root);
            services.Configure<FtpServerOptions>(o => { o.ServerAddress = "127.0.0.1"; o.Port = port; });
            services.AddSingleton<IMembershipProvider>(new Membership(user, password));
            services.AddSingleton<IFtpMiddleware>(new Cutoff(offline));
            services.AddFtpServer(b => b.UseDotNetFileSystem().UseSingleRoot());
            provider = services.BuildServiceProvider();
            host = provider.GetRequiredService<IFtpServerHost>();
            await host.StartAsync(CancellationToken.None);
        }

        public async Task StopAsync()
        {
            await host.StopAsync(CancellationToken.None);
            await provider.DisposeAsync();
        }

        class Cutoff : IFtpMiddleware
        {
            readonly Func<bool> offline;

            public Cutoff(Func<bool> offline) => this.offline = offline;

            /// <summary>
            /// While offline() returns true, each command is answered only by closing the
            /// connection and never reaches the file system; this imitates a phone without network,
            /// which no real FTP server can see.
            /// </summary>
            public Task InvokeAsync(FtpContext context, FtpRequestDelegate next) =>
                offline() ? context.ServerCommandWriter.WriteAsync(new CloseConnectionServerCommand()).AsTask() : next(context);
        }

        class Membership : IMembershipProvider
        {
            readonly string user, password;

            public Membership(string user, string password)
            {
                this.user = user;
                this.password = password;
            }

            public Task<MemberValidationResult> ValidateUserAsync(string username, string pass)
            {
                if (username != user || pass != password)
                {
                    return Task.FromResult(new MemberValidationResult(MemberValidationStatus.InvalidLogin));
                }
                var identity = new ClaimsIdentity(new[] { new Claim(ClaimsIdentity.DefaultNameClaimType, username) }, "ftp");
                return Task.FromResult(new MemberValidationResult(MemberValidationStatus.AuthenticatedUser, new ClaimsPrincipal(identity)));
            }
        }
    }
}
