/*
 * Reports network availability as a state with change events, and gives current network info.
 */
using System;

namespace IxveZa 
{
    public interface INetworkStuff
    {
		NetworkState CurrentState { get; }
        event EventHandler<ClServiceStateChangeEventArgs<NetworkState>> StateChange;
        NetworkInfo GetCurrentInfo();
    }
}
