/*
 * Stands in for the Plugin.Connectivity package (CrossConnectivity). On the desktop the network
 * state is a switch the host sets with CrossConnectivity.SetConnected; flipping it raises
 * ConnectivityChanged as the phone's network change would.
 */
using System;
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
    }
}
