using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using FluentFTP;
using Plugin.Connectivity;
using Plugin.Connectivity.Abstractions;
using Xamarin.Forms;

namespace MasterApp
{
    /// <summary>
    /// The network state and the FTP transfers of module files and captures. FTP_URL is the host,
    /// optionally with ":port". A web URL is turned into its FTP path by replacing FTP_REPLACE_URL
    /// with FTP_REPLACE_PREFIX and putting FTP_PREFIX in front. Transfers report to MessagingCenter
    /// with this INetwork as sender: "FileTransferProgress" (long[] { bytes, percent }) while they
    /// run and "FileTransferComplete" when they have finished; an aborted or failed transfer sends
    /// no completion and leaves no file.
    /// </summary>
    public class Network : INetwork
    {
        AsyncFtpClient client;
        bool ssl;
        CancellationTokenSource cancel = new CancellationTokenSource();

        public Network(bool ssl)
        {
            this.ssl = ssl;
        }

        public static bool hasConnectivity()
        {
            return CrossConnectivity.Current.IsConnected;
        }

        public IEnumerable<ConnectionType> getConnectionTypes()
        {
            return CrossConnectivity.Current.ConnectionTypes;
        }

        /// <summary>
        /// Whether a TCP connection to host ("name" or "name:port", port 80 by default) opens in time.
        /// </summary>
        public async Task<bool> isReachable(string host, int msTimeout = 5000)
        {
            string[] parts = host.Split(':');
            using (var tcp = new TcpClient())
            {
                Task connect = tcp.ConnectAsync(parts[0], parts.Length > 1 ? int.Parse(parts[1]) : 80);
                try
                {
                    return await Task.WhenAny(connect, Task.Delay(msTimeout)) == connect && tcp.Connected;
                }
                catch (SocketException)
                {
                    return false;
                }
            }
        }

        public void useSSL(bool ssl)
        {
            this.ssl = ssl;
            disconnect();
        }

        public static string getFTPPath(string uri)
        {
            string path = uri.Split('?')[0];
            if (Constants.FTP_REPLACE_URL != "" && path.StartsWith(Constants.FTP_REPLACE_URL))
            {
                path = Constants.FTP_REPLACE_PREFIX + path.Substring(Constants.FTP_REPLACE_URL.Length);
            }
            return Constants.FTP_PREFIX + Uri.UnescapeDataString(path);
        }

        async Task<AsyncFtpClient> connect(CancellationToken token)
        {
            if (client == null)
            {
                string[] parts = Constants.FTP_URL.Split(':');
                client = new AsyncFtpClient(parts[0], Constants.FTP_USER, Constants.FTP_PASS, parts.Length > 1 ? int.Parse(parts[1]) : 21);
                client.Config.EncryptionMode = ssl ? FtpEncryptionMode.Explicit : FtpEncryptionMode.None;
            }
            if (!client.IsConnected)
            {
                await client.Connect(token);
            }
            return client;
        }

        /// <summary>
        /// Passes FluentFTP's progress on in order: through the caller's synchronization context
        /// (the UI thread) when it has one, else at once on the transfer's thread.
        /// </summary>
        class ProgressReport : IProgress<FtpProgress>
        {
            public INetwork sender;
            public SynchronizationContext context = SynchronizationContext.Current;

            public void Report(FtpProgress value)
            {
                long[] args = { value.TransferredBytes, (long)Math.Max(0, value.Progress) };
                if (context == null)
                {
                    MessagingCenter.Send(sender, "FileTransferProgress", args);
                }
                else
                {
                    context.Post(_ => MessagingCenter.Send(sender, "FileTransferProgress", args), null);
                }
            }
        }

        async Task<bool> transfer(string localPath, string uri, bool download, bool verify = false)
        {
            cancel = new CancellationTokenSource();
            CancellationToken token = cancel.Token;
            var progress = new ProgressReport { sender = this };
            FtpVerify check = verify ? FtpVerify.Retry : FtpVerify.None;
            try
            {
                AsyncFtpClient ftp = await connect(token);
                FtpStatus status = download
                    ? await ftp.DownloadFile(localPath, getFTPPath(uri), FtpLocalExists.Overwrite, check, progress, token)
                    : await ftp.UploadFile(localPath, getFTPPath(uri), FtpRemoteExists.Overwrite, true, check, progress, token);
                if (status == FtpStatus.Failed)
                {
                    throw new IOException("FTP transfer failed: " + uri);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Network " + (download ? "download " : "upload ") + uri + ": " + ex.Message);
                if (download && File.Exists(localPath))
                {
                    File.Delete(localPath);
                }
                return false;
            }
            MessagingCenter.Send<INetwork>(this, "FileTransferComplete");
            return true;
        }

        public void downloadFile(string uri, string localPath)
        {
            Task.Run(() => transfer(localPath, uri, true)).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Without awaitCall the transfer goes on in the background and the task is done at once.
        /// </summary>
        public async Task<bool> downloadFileAsync(string uri, string localPath, bool awaitCall)
        {
            Task<bool> running = transfer(localPath, uri, true);
            return awaitCall ? await running : true;
        }

        /// <summary>
        /// A file module's file to its local path (elements[0].localUrl); verify has FluentFTP
        /// compare the result with the server's file.
        /// </summary>
        public Task<bool> downloadFile(ModuleModel m, bool verify)
        {
            return transfer(m.elements[0].localUrl, m.elements[0].url, true, verify);
        }

        public void uploadFile(string localPath, string uri)
        {
            Task.Run(() => transfer(localPath, uri, false)).GetAwaiter().GetResult();
        }

        public void uploadFileAsync(string localPath, string uri)
        {
            transfer(localPath, uri, false);
        }

        public void abortTransfer()
        {
            cancel.Cancel();
        }

        public void disconnect()
        {
            AsyncFtpClient old = client;
            client = null;
            if (old != null)
            {
                Task.Run(async () =>
                {
                    await old.Disconnect();
                    old.Dispose();
                });
            }
        }

        public bool isConnected()
        {
            return client != null && client.IsConnected;
        }

        public long getRemoteFileSizes(List<string> uris)
        {
            return Task.Run(async () =>
            {
                AsyncFtpClient ftp = await connect(CancellationToken.None);
                long total = 0;
                foreach (string uri in uris)
                {
                    total += Math.Max(0, await ftp.GetFileSize(getFTPPath(uri)));
                }
                return total;
            }).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Push registration is the phone's part (its push service): the app asks for it with the
        /// "RegisterPush" message carrying the push category, once or again when forced.
        /// </summary>
        public void registerPush(bool force)
        {
            if (force || SettingsLocal.Default.forceReg)
            {
                SettingsLocal.Default.forceReg = false;
                MessagingCenter.Send<INetwork, int>(this, "RegisterPush", Constants.pushCategoryID);
            }
        }
    }
}
