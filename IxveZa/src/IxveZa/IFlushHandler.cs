using System;

using SQLite;

namespace IxveZa
{
	/// <summary>
	/// Process queues actions and Flush commits them; dispose the handler after the last flush.
	/// </summary>
	public interface IFlushHandler : IDisposable
	{
		void Process(BaseAction action);
		void Flush();
	}
}
