using System;
using System.Collections.Generic;

namespace Quavotix.ViewModels
{
	/// <summary>
	/// Lifecycle, busy flag and validation shared by the view models. Init subscribes a model to
	/// its services (OnInit) and DeInit lets it go again (OnDeInit).
	/// </summary>
	public class ViewModelBase
	{
		readonly List<string> mValidationErrors = new List<string>();

		/// <param name="init">If set to <c>true</c> the model is initialized right away.</param>
		public ViewModelBase(bool init)
		{
			if (init)
			{
				Init();
			}
		}

		public bool IsBusy { get; set; }

		public bool IsInitialized { get; private set; }

		public void Init()
		{
			if (IsInitialized)
			{
				return;
			}
			IsInitialized = true;
			OnInit();
		}

		public void DeInit()
		{
			if (!IsInitialized)
			{
				return;
			}
			IsInitialized = false;
			OnDeInit();
		}

		protected virtual void OnInit()
		{
		}

		protected virtual void OnDeInit()
		{
		}

		/// <summary>
		/// Derived models check their rules with ValidateProperty, then call this, which throws
		/// with every failed rule's message, one per line.
		/// </summary>
		public virtual void Validate()
		{
			if (mValidationErrors.Count == 0)
			{
				return;
			}
			var message = string.Join("\n", mValidationErrors);
			mValidationErrors.Clear();
			throw new InvalidOperationException(message);
		}

		protected void ValidateProperty(Func<bool> rule, string message)
		{
			if (!rule())
			{
				mValidationErrors.Add(message);
			}
		}
	}
}
