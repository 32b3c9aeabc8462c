namespace IxveZa
{
	/// <summary>
	/// One queued write for an IFlushHandler; batches of them go through IBatchFactory.
	/// </summary>
	public abstract class BaseAction
	{
	}
}
