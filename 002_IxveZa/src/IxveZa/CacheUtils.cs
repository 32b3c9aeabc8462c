using System.Security.Cryptography;

namespace IxveZa
{	
	internal static class CacheUtils
	{
		/// <summary>
		/// Cache data written under another format version would not match this value.
		/// </summary>
		internal const string CurrentFormatVersion = "1";
		
		private const string KeyName = "StorageKey";
		private const int NonceLength = 4;
	}
}
