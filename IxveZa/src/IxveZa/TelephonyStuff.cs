/*
 * Tracks whether the device is in a call and raises StateChange only when that idle/in-call status
 * flips. Init must run first: it fetches the telephony service, registers a call-state listener,
 * and records the starting state. Each listener callback re-reads the manager's call state through
 * DetermineCurrentState. Subscribers are held as weak handlers.
 */
using Android.Content;
using Android.Telephony;
using System;

namespace IxveZa {

  public class TelephonyStuff : ITelephonyStuff {

    // =========================
    // INTERNAL TELEPHONY LISTENER CLASS

    private class TelephonyListener : PhoneStateListener {

      public delegate void CallChangedHandler();
      public event CallChangedHandler CallChanged;

      internal TelephonyListener(CallChangedHandler handler) {
        CallChanged += handler;
      }

      public override void OnCallStateChanged(CallState state, string incomingNumber) {
        CallChanged();
      }
    }

    // =========================
    // MEMBERS

    private TelephonyManager mTelMgr;

    /// <summary>
    /// Starting with an empty delegate lets HandleCallChanged invoke it without a null check.
    /// </summary>
    private EventHandler<TelephonyStateChangeEventArgs> mStateChangeEvent = delegate {};

    public event EventHandler<TelephonyStateChangeEventArgs> StateChange {
      add {
        // The lambda lets the weak wrapper remove itself from mStateChangeEvent.
        mStateChangeEvent += WeakEventHandler<TelephonyStateChangeEventArgs>.Create(value, (h) => mStateChangeEvent -= h);
      }
      remove {
        mStateChangeEvent -= WeakEventHandler<TelephonyStateChangeEventArgs>.EventFindWeakHandler(mStateChangeEvent, value);
      }
    }

    public TelephonyState CurrentState { get; private set; }

    // =========================
    // CONSTRUCTORS

    internal TelephonyStuff() {
    }

    // =========================
    // PUBLIC INTERFACE

    public void Init(Context context) {

      mTelMgr = (TelephonyManager)context.GetSystemService(Context.TelephonyService);

      var listener = new TelephonyListener(HandleCallChanged);
      mTelMgr.Listen(listener, PhoneStateListenerFlags.CallState);

      CurrentState = DetermineCurrentState();
    }

    // =========================
    // PRIVATES

    private void HandleCallChanged() {

      TelephonyState oldState = CurrentState;
      TelephonyState curState = DetermineCurrentState();

      // Ringing then Offhook both map to InCall, so the second callback raises no event.
      if (oldState != curState) {
        CurrentState = curState;
        mStateChangeEvent(this, new TelephonyStateChangeEventArgs(curState));
      }
    }

    private TelephonyState DetermineCurrentState() {
      // Any non-idle state, ringing or off-hook, counts as being in a call.
      bool isInCall = mTelMgr.CallState != CallState.Idle;
      return isInCall ? TelephonyState.InCall : TelephonyState.Idle;
    }
  }
}
