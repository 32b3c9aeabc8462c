using System;

namespace IxveZa
{
    #if __IOS__
    #elif __ANDROID__
    using Android.Content;
    using Android.Net;
    using Android.Net.Wifi;
    using Android.Telephony;

    public class NetworkStuff : ClServiceBase<NetworkState>, INetworkStuff
    {
        Context mContext;
        ConnectivityManager mConnectivityManager;
        TelephonyManager mTelephonyManager;

        public void Init (Context context)
        {
            mContext = context;
            mConnectivityManager = (ConnectivityManager) mContext.GetSystemService (Context.ConnectivityService);
            mTelephonyManager = (TelephonyManager) mContext.GetSystemService (Context.TelephonyService);

            if (IsAvailable)
                SetNewState (NetworkState.Available);
        }

        event EventHandler<ClServiceStateChangeEventArgs<NetworkState>> INetworkStuff.StateChange
        {
            add { StateChange += value; }
            remove { StateChange -= value; }
        }

        internal void HandleConnectivityChange ()
        {
            SetNewState (IsAvailable ? NetworkState.Available : NetworkState.NotAvailable);
        }

        public NetworkInfo GetCurrentInfo ()
        {
            switch (CurrentType)
            {
                case NetworkInfo.Type.Cell:
                    return new NetworkInfo (NetworkInfo.Type.Cell, mTelephonyManager.NetworkOperatorName);

                case NetworkInfo.Type.WiFi:
                    var wifiMgr = (WifiManager) mContext.GetSystemService (Context.WifiService);
                    return new NetworkInfo (NetworkInfo.Type.WiFi, wifiMgr.ConnectionInfo.SSID);

                default:
                    return new NetworkInfo (NetworkInfo.Type.None, null);
            }
        }

        NetworkInfo.Type CurrentType
        {
            get
            {
                Android.Net.NetworkInfo activeNetwork = mConnectivityManager.ActiveNetworkInfo;
                if (activeNetwork == null)
                    return NetworkInfo.Type.None;

                switch (activeNetwork.Type)
                {
                    case ConnectivityType.Wifi:
                        return NetworkInfo.Type.WiFi;

                    case ConnectivityType.Mobile:
                    case ConnectivityType.MobileDun:
                    case ConnectivityType.MobileHipri:
                    case ConnectivityType.MobileMms:
                    case ConnectivityType.MobileSupl:
                    case ConnectivityType.Wimax:
                        return NetworkInfo.Type.Cell;
                }

                return NetworkInfo.Type.None;
            }
        }

        bool IsAvailable
        {
            get
            {
                var networks = mConnectivityManager.GetAllNetworkInfo ();
                if (networks != null)
                {
                    foreach (var netInfo in networks)
                    {
                        if (netInfo.IsConnected)
                            return true;
                    }
                }

                return false;
            }
        }
    }
    #endif
}
