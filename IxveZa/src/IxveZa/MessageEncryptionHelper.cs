using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;

namespace IxveZa
{
	/// <summary>
	/// Encrypts user message payloads with their conversation's key (AES-256-GCM) and keeps the
	/// keys it fetched from /v1/keys/{kid}, reply data {"kid", "key": base64 of 32 bytes}.
	/// An encrypted payload is {"kid": key id, "n": base64 nonce, "c": base64 ciphertext and tag};
	/// a conversation without a KeyId sends its payload as it is.
	/// </summary>
	public class MessageEncryptionHelper
	{
		private const int NonceSize = 12;
		private const int TagSize = 16;

		private readonly IAuthenticationService mAuthService;
		private readonly IBackendClient mBackendClient;
		private readonly Dictionary<string, byte[]> mKeys = new Dictionary<string, byte[]>();

		public MessageEncryptionHelper(IAuthenticationService authService, IBackendClient backendClient)
		{
			mAuthService = authService;
			mBackendClient = backendClient;
		}

		public static bool IsEncrypted(JObject payload)
		{
			return payload != null && payload["c"] != null;
		}

		internal JObject Encrypt(IConversation conversation, JObject payload)
		{
			if (conversation == null || string.IsNullOrEmpty(conversation.KeyId)) {
				return payload;
			}
			var plain = Encoding.UTF8.GetBytes(payload.ToString(Newtonsoft.Json.Formatting.None));
			var nonce = RandomNumberGenerator.GetBytes(NonceSize);
			var sealedData = new byte[plain.Length + TagSize];
			using (var aes = new AesGcm(GetKey(conversation.KeyId), TagSize)) {
				aes.Encrypt(nonce, plain, sealedData.AsSpan(0, plain.Length), sealedData.AsSpan(plain.Length));
			}
			return new JObject {
				{ "kid", conversation.KeyId },
				{ "n", Convert.ToBase64String(nonce) },
				{ "c", Convert.ToBase64String(sealedData) }
			};
		}

		/// <summary>
		/// Throws when the key is unknown or the data was tampered with.
		/// </summary>
		internal JObject Decrypt(JObject payload)
		{
			if (!IsEncrypted(payload)) {
				return payload;
			}
			var nonce = Convert.FromBase64String((string)payload["n"]);
			var sealedData = Convert.FromBase64String((string)payload["c"]);
			if (sealedData.Length < TagSize) {
				throw new CryptographicException("Encrypted payload too short");
			}
			var plain = new byte[sealedData.Length - TagSize];
			using (var aes = new AesGcm(GetKey((string)payload["kid"]), TagSize)) {
				aes.Decrypt(nonce, sealedData.AsSpan(0, plain.Length), sealedData.AsSpan(plain.Length), plain);
			}
			return JObject.Parse(Encoding.UTF8.GetString(plain));
		}

		private byte[] GetKey(string keyId)
		{
			if (string.IsNullOrEmpty(keyId)) {
				throw new CryptographicException("Encrypted payload without key id");
			}
			lock (mKeys) {
				byte[] key;
				if (mKeys.TryGetValue(keyId, out key)) {
					return key;
				}
			}
			var json = mBackendClient.Get(mAuthService.User, BackendEndpoints.N_V1_Keys + "/" + Uri.EscapeDataString(keyId), null);
			var data = JObject.Parse(json)["data"];
			var fetched = Convert.FromBase64String((string)data["key"]);
			lock (mKeys) {
				mKeys[keyId] = fetched;
			}
			return fetched;
		}
	}
}
