/*
 * Raises ConnectionStatusChanged with empty arguments for every broadcast it receives, so
 * subscribers must check the network state themselves.
 */
using System;
using Android.Content;

namespace beldato.Helpers
{
    [BroadcastReceiver]
    public class NetworkStatusBroadcastReceiver : BroadcastReceiver
    {
        public event EventHandler ConnectionStatusChanged;

        public override void OnReceive(Context context, Intent intent)
        {
            ConnectionStatusChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
