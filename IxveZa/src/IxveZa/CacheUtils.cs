using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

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

		/// <summary>
		/// Hands the stream to read as UTF-8 text; false when read says the content is unusable.
		/// </summary>
		internal static bool ReadFromStream(Stream stream, Func<StreamReader, bool> read)
		{
			using (var reader = new StreamReader(stream, Encoding.UTF8))
				return read(reader);
		}

		internal static void WriteToStream(Stream stream, Action<StreamWriter> write)
		{
			using (var writer = new StreamWriter(stream, new UTF8Encoding(false)))
				write(writer);
		}
	}
}
