using System;

namespace IxveZa {
	/// <summary>
	/// Immutable pair of states passed with every state change.
	/// </summary>
	public class ClServiceStateChangeEventArgs<T> : EventArgs {
		T newState, oldState;

		internal ClServiceStateChangeEventArgs (T newState, T oldState) {
			this.newState = newState;
			this.oldState = oldState;
		}

		public T NewState { get { return newState; } }
		public T OldState { get { return oldState; } }
	}

	public class ClServiceBase<T> : IServiceBase<T> {
		EventHandler<ClServiceStateChangeEventArgs<T>> stateChangeEvent;

		public event EventHandler<ClServiceStateChangeEventArgs<T>> StateChange {
			// Handlers are wrapped weakly so collected subscribers unregister themselves and do
			// not keep their owners alive.
			add {
				//I give this service weak handler semantics: automatically "-=" on disposed garbage collected objects
				stateChangeEvent += WeakEventHandler<ClServiceStateChangeEventArgs<T>>.Create(value, 
					h => stateChangeEvent -= h);
			}
			remove { 
				// Removal must find the wrapper built on add; removing the raw delegate would not
				// match.
				stateChangeEvent -= WeakEventHandler<ClServiceStateChangeEventArgs<T>>.EventFindWeakHandler (stateChangeEvent, value);
			}
		}

		void OnStateChange (T newState, T oldState) {
			// Copied first so a handler removed during the call cannot null the field between
			// check and invoke.
			var handler = stateChangeEvent;
			if (handler == null) return;

			var args = new ClServiceStateChangeEventArgs<T> (newState, oldState);
			handler (this, args);
		}

		public virtual T CurrentState { get; protected set; }

		/// <summary>
		/// Sets the new state and invokes OnStateChange, but only if the value changed
		/// </summary>
		/// <param name="newState">The new value of CurrentState.</param>
		protected internal virtual void SetNewState(T newState) {
			var oldState = CurrentState;
			// Equal states raise nothing; for reference types a null newState throws here.
			if (newState.Equals (oldState)) return;

			CurrentState = newState;
			OnStateChange (newState, oldState);
		}
	}

	public class BackendExceptionEventArgs : EventArgs 
	{
		public BackendExceptionEventArgs (Exception ex) {
			Exception = ex;
		}

		public Exception Exception {
			get;
			private set;
		}
	}
}
