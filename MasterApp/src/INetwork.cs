/*
 * Declares platform networking: connection types, host reachability, SSL toggling, file transfer
 * with abort, connection state, remote size totals and push registration.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using Plugin.Connectivity.Abstractions;

namespace MasterApp
{
    public interface INetwork
    {
        IEnumerable<ConnectionType> getConnectionTypes();
        /// <summary>
        /// Callers that omit msTimeout get 5000.
        /// </summary>
        Task<bool> isReachable(string host, int msTimeout = 5000);

        void useSSL(bool ssl);

        void downloadFile(String uri, String localPath);
        Task<bool> downloadFileAsync(String uri, String localPath, bool awaitCall);
        void uploadFile(String localPath, String uri);
        void uploadFileAsync(String localPath, String uri);
        void abortTransfer();
        void disconnect();
        bool isConnected();
        /// <summary>
        /// Takes a list of URIs but returns a single long for the whole list.
        /// </summary>
        long getRemoteFileSizes(List<string> uris);

        void registerPush(bool force);
    }
}
