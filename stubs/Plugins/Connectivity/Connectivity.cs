/*
 * Stands in for the Plugin.Connectivity package (CrossConnectivity). On the desktop the network
 * state is a switch the host sets with CrossConnectivity.SetConnected; flipping it raises
 * ConnectivityChanged as the phone's network change would. IsReachable opens a TCP connection to
 * the host it is given.
 */
using System;
using System.Net.Sockets;
using System.Threading.Tasks;
using Plugin.Connectivity.Abstractions;

namespace Plugin.Connectivity.Abstractions
{
    public class ConnectivityChangedEventArgs : EventArgs
    {
        public bool IsConnected { get; set; }
    }

    public interface IConnectivity
    {
        bool IsConnected { get; }
        Task<bool> IsReachable(string host, int msTimeout = 5000);
        event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;
    }
}

namespace Plugin.Connectivity
{
    public static class CrossConnectivity
    {
        static readonly ConnectivityImplementation current = new ConnectivityImplementation();

        public static IConnectivity Current => current;

        /// <summary>
        /// Host hook: turns the network on or off; a change raises ConnectivityChanged.
        /// </summary>
        public static void SetConnected(bool connected)
        {
            current.SetConnected(connected);
        }
    }

    class ConnectivityImplementation : IConnectivity
    {
        volatile bool isConnected = true;

        public bool IsConnected => isConnected;

        public event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

        internal void SetConnected(bool connected)
        {
            if (isConnected == connected)
                return;
            isConnected = connected;
            ConnectivityChanged?.Invoke(this, new ConnectivityChangedEventArgs { IsConnected = connected });
        }

        public async Task<bool> IsReachable(string host, int msTimeout = 5000)
        {
            if (!isConnected || string.IsNullOrEmpty(host))
                return false;
            string name = host;
            int port = 80;
            if (Uri.TryCreate(host, UriKind.Absolute, out var uri) && !string.IsNullOrEmpty(uri.Host))
            {
                name = uri.Host;
                port = uri.Port;
            }
            try
            {
                using (var client = new TcpClient())
                {
                    var connect = client.ConnectAsync(name, port);
                    if (await Task.WhenAny(connect, Task.Delay(msTimeout)) != connect)
                        return false;
                    await connect;
                    return client.Connected;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
