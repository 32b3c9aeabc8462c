using System;
using Quavotix.Common;
using Quavotix.Auth;

namespace IxveZa 
{
    public interface INetworkStuff
    {
		NetworkState CurrentState { get; }
        event EventHandler<ClServiceStateChangeEventArgs<NetworkState>> StateChange;
        NetworkInfo GetCurrentInfo();
    }
}
