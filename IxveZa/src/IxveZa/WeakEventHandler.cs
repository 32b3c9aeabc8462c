using System;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace IxveZa
{
	/// <summary>
	/// Event handlers that don't keep their subscriber alive: once the subscriber is collected,
	/// the next raise unregisters the wrapper. A handler on a compiler-made closure is kept as it
	/// is, since nothing else holds the closure.
	/// </summary>
	public static class WeakEventHandler<T> where T : EventArgs
	{
		class Weak
		{
			public WeakReference Target;
			public MethodInfo Method;
			public Action<EventHandler<T>> Unregister;
			public EventHandler<T> Wrapper;

			public void Invoke (object sender, T e)
			{
				var target = Target.Target;
				if (target == null) {
					Unregister (Wrapper);
					return;
				}
				((EventHandler<T>)Delegate.CreateDelegate (typeof(EventHandler<T>), target, Method)) (sender, e);
			}
		}

		public static EventHandler<T> Create (EventHandler<T> handler, Action<EventHandler<T>> unregister)
		{
			var target = handler.Target;
			if (target == null || target.GetType ().IsDefined (typeof(CompilerGeneratedAttribute), false))
				return handler;

			var weak = new Weak { Target = new WeakReference (target), Method = handler.Method, Unregister = unregister };
			weak.Wrapper = weak.Invoke;
			return weak.Wrapper;
		}

		/// <summary>
		/// The wrapper in chain that Create made for original, or null.
		/// </summary>
		public static EventHandler<T> EventFindWeakHandler (EventHandler<T> chain, EventHandler<T> original)
		{
			if (chain == null || original == null)
				return null;
			foreach (EventHandler<T> handler in chain.GetInvocationList ()) {
				var weak = handler.Target as Weak;
				if (weak != null ? weak.Method == original.Method && weak.Target.Target == original.Target : handler == original)
					return handler;
			}
			return null;
		}
	}
}
