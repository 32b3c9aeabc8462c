namespace IxveZa
{
	/// <summary>
	/// Logging without a category, through the default logger.
	/// </summary>
	public static class Clog
	{
		public static void Debug (string message, params object[] args)
		{
			Logger.Default.Debug (LogCategory.Connection, message, args);
		}

		public static void Error (string message, params object[] args)
		{
			Logger.Default.Error (LogCategory.Connection, message, args);
		}
	}
}
