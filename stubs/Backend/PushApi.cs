// The replacement backend (a stand-in for the product's server). This file holds the push host, a plain
// stand-in for the phones' push service (a device registers for an id, then keeps one request open down
// which each push comes as a line of JSON), and the server's side of push: each chat message it stores
// goes to the other participants that gave a push token (/v1/push), with the fields the app's push
// service reads.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Channels;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Quavotix.Backend
{
	public sealed partial class BackendServer
	{
		// The pushes waiting for each registered device, by registration id.
		readonly ConcurrentDictionary<string, Channel<string>> pushes = new ();

		partial void MapPush ()
		{
			web.MapPost ("/push/register", () => {
				var id = Store.Token ();
				pushes[id] = Channel.CreateUnbounded<string> ();
				return Results.Text (id);
			});

			web.MapGet ("/push/{id}", async (HttpContext c, string id) => {
				if (!pushes.TryGetValue (id, out var queue)) {
					c.Response.StatusCode = 404;
					return;
				}
				await c.Response.Body.FlushAsync ();
				await foreach (var push in queue.Reader.ReadAllAsync (c.RequestAborted)) {
					await c.Response.WriteAsync (push + "\n");
					await c.Response.Body.FlushAsync ();
				}
			});
		}

		// "rid" the recipient's employee id, "id" the message's, "cid" its conversation, "f" its type,
		// "an" the author's name and "t" its text (the payload decrypted with the conversation's key).
		void Push (Conversation conv, Employee author, JsonObject m)
		{
			JsonObject p = m["p"] as JsonObject;
			try {
				if (p?["c"] != null) {
					var nonce = Convert.FromBase64String ((string) p["n"]);
					var data = Convert.FromBase64String ((string) p["c"]);
					var plain = new byte[data.Length - 16];
					using (var aes = new AesGcm (conv.Key, 16))
						aes.Decrypt (nonce, data.AsSpan (0, plain.Length), data.AsSpan (plain.Length), plain);
					p = JsonNode.Parse (plain) as JsonObject;
				}
			} catch (Exception) {
				p = null;
			}
			foreach (var eid in Store.Participants (conv).Where (e => e != author.Id)) {
				string token;
				lock (Store)
					token = Store.Users.Where (u => u.Employee?.Id == eid).Select (u => Store.PushTokens.GetValueOrDefault (u.Id)).FirstOrDefault (t => t != null);
				if (token != null && pushes.TryGetValue (token, out var queue))
					queue.Writer.TryWrite (JsonSerializer.Serialize (new {
						rid = eid.ToString (), id = (string) m["id"], cid = conv.Id, f = m["f"]?.ToString (),
						an = $"{author.FirstName} {author.LastName}".Trim (), t = (string) p?["t"],
					}));
			}
		}
	}
}
