using System;
using System.Security.Cryptography;

namespace IxveZa
{
	/// <summary>
	/// AES for what the settings store: a random IV followed by the CBC cipher text, as base64.
	/// The key comes from the key store.
	/// </summary>
	public static class SettingsEncryptionHelper
	{
		/// <summary>
		/// Decrypted bytes; only the first Length bytes of Buffer are valid.
		/// </summary>
		public class Result
		{
			public byte[] Buffer;
			public int Length;
		}

		/// <summary>
		/// Returns null on failure.
		/// </summary>
		public static string AesEncrypt (byte[] data)
		{
			try {
				using (var aes = Aes.Create ()) {
					aes.Key = PlatformStuff.KeyStore.GetKey ();
					var cipher = aes.EncryptCbc (data, aes.IV);
					var blob = new byte[aes.IV.Length + cipher.Length];
					aes.IV.CopyTo (blob, 0);
					cipher.CopyTo (blob, aes.IV.Length);
					return Convert.ToBase64String (blob);
				}
			} catch (Exception ex) {
				Logger.Default.Error (LogCategory.Auth, "Encrypting settings failed: {0}", ex.Message);
				return null;
			}
		}

		/// <summary>
		/// Returns null when nothing is stored or the blob can't be read with the current key.
		/// </summary>
		public static Result AesDecrypt (string data)
		{
			if (data == null)
				return null;
			try {
				var blob = Convert.FromBase64String (data);
				using (var aes = Aes.Create ()) {
					aes.Key = PlatformStuff.KeyStore.GetKey ();
					var iv = new byte[aes.BlockSize / 8];
					Array.Copy (blob, iv, iv.Length);
					var plain = aes.DecryptCbc (new ReadOnlySpan<byte> (blob, iv.Length, blob.Length - iv.Length), iv);
					return new Result { Buffer = plain, Length = plain.Length };
				}
			} catch (Exception ex) {
				Logger.Default.Error (LogCategory.Auth, "Decrypting settings failed: {0}", ex.Message);
				return null;
			}
		}

		/// <summary>
		/// Throws the key away; a new one is made on the next encryption.
		/// </summary>
		public static void AesReset ()
		{
			PlatformStuff.KeyStore.DeleteKey ();
		}
	}
}
