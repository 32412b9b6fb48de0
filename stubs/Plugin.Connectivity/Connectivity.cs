// Stands in for the Plugin.Connectivity package: the phone's network state. The host says which
// connections the device has (CrossConnectivity.SetConnectionTypes); the app reads them.
using System.Collections.Generic;
using System.Linq;
using Plugin.Connectivity.Abstractions;

namespace Plugin.Connectivity.Abstractions
{
    public enum ConnectionType
    {
        Cellular,
        WiFi,
        Desktop
    }

    public interface IConnectivity
    {
        bool IsConnected { get; }
        IEnumerable<ConnectionType> ConnectionTypes { get; }
    }
}

namespace Plugin.Connectivity
{
    public static class CrossConnectivity
    {
        static readonly ConnectivityImplementation implementation = new ConnectivityImplementation();

        public static IConnectivity Current => implementation;

        // Host: the connections the device has now; none given means offline.
        public static void SetConnectionTypes(params ConnectionType[] types)
        {
            implementation.types = types.ToArray();
        }
    }

    class ConnectivityImplementation : IConnectivity
    {
        internal ConnectionType[] types = { ConnectionType.WiFi };

        public bool IsConnected => types.Length > 0;

        public IEnumerable<ConnectionType> ConnectionTypes => types;
    }
}
