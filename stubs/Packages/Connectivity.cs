// Stand-in for Plugin.Connectivity: the host switches the device on- and offline through
// SetConnected, which raises ConnectivityChanged on a change.
using System;
using Plugin.Connectivity.Abstractions;

namespace Plugin.Connectivity
{
    public static class CrossConnectivity
    {
        public static ConnectivityImplementation Current { get; } = new ConnectivityImplementation();
    }

    public class ConnectivityImplementation
    {
        public bool IsConnected { get; private set; } = true;

        public event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

        public void SetConnected(bool connected)
        {
            if (IsConnected == connected)
                return;

            IsConnected = connected;
            ConnectivityChanged?.Invoke(this, new ConnectivityChangedEventArgs { IsConnected = connected });
        }
    }
}

namespace Plugin.Connectivity.Abstractions
{
    public class ConnectivityChangedEventArgs : EventArgs
    {
        public bool IsConnected { get; set; }
    }
}
