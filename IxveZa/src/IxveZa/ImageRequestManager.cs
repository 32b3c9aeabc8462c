using System;
using System.Collections.Generic;
using System.IO;

namespace IxveZa
{
	/// <summary>
	/// Images by URL: from memory when recently used, else from the file cache or the network.
	/// Callbacks run off the main thread.
	/// </summary>
	public class ImageRequestManager<T> : RequestManager where T : class
	{
		/// <summary>
		/// 8 MiB is 8,388,608, in the units returned by mSize.
		/// </summary>
		const int MemoryBudget = 8 * 1024 * 1024;

		public delegate T ImageConverterDelegate (Stream stream);

		readonly ImageConverterDelegate mConverter;
		readonly Func<T, int> mSize;
		readonly Dictionary<Uri, List<Action<Uri, T>>> mCallbacks = new Dictionary<Uri, List<Action<Uri, T>>> ();
		readonly Dictionary<Uri, T> mMemory = new Dictionary<Uri, T> ();
		readonly LinkedList<Uri> mRecent = new LinkedList<Uri> ();
		int mMemoryUsed;

		public ImageRequestManager (ImageConverterDelegate converter, Func<T, int> size)
			: base ("images")
		{
			mConverter = converter;
			mSize = size;
		}

		public void RequestImage (Uri uri, int key, Action<Uri, T> callback)
		{
			T image;
			// This lock also guards mMemory, mRecent and mMemoryUsed.
			lock (mCallbacks) {
				if (!mMemory.TryGetValue (uri, out image)) {
					List<Action<Uri, T>> waiting;
					if (!mCallbacks.TryGetValue (uri, out waiting))
						mCallbacks [uri] = waiting = new List<Action<Uri, T>> ();
					waiting.Add (callback);
				}
			}
			// A memory hit still calls back on the pool, never inline. Every miss calls
			// RequestFile, even when callbacks for that URI already wait.
			if (image != null)
				ClTask.Run (() => callback (uri, image));
			else
				RequestFile (uri);
		}

		/// <summary>
		/// Uploads the photo, then keeps the square images under the employee's new image URLs.
		/// onSaved runs on the main thread, whether or not the upload worked.
		/// </summary>
		public void UploadPhoto (ClEmployee employee, T largeSquareBitmap, T smallSquareBitmap, T largeRoundedBitmap, byte[] originalSquarePhotoBytes, Action onSaved)
		{
			AppServices.DirectoryService.UploadPhotoAsync (employee, originalSquarePhotoBytes).ContinueWith (t => {
				if (!t.IsFaulted && employee.HasImage ()) {
					Remember (new Uri (employee.ImageUrl), largeSquareBitmap);
					Remember (new Uri (employee.ImageUrlSmall), smallSquareBitmap);
				}
				// Runs whether or not the upload worked.
				onSaved ();
			}, AppServices.MainThreadScheduler);
		}

		void Remember (Uri uri, T image)
		{
			lock (mCallbacks) {
				if (mMemory.ContainsKey (uri)) {
					mMemoryUsed -= mSize (mMemory [uri]);
					// LinkedList.Remove by value walks the list, so this step is linear in the
					// number of cached images.
					mRecent.Remove (uri);
				}
				mMemory [uri] = image;
				mRecent.AddFirst (uri);
				mMemoryUsed += mSize (image);
				// Evicts least recently stored first but never the newest, so a single image over
				// budget stays cached.
				while (mMemoryUsed > MemoryBudget && mRecent.Count > 1) {
					var oldest = mRecent.Last.Value;
					mRecent.RemoveLast ();
					mMemoryUsed -= mSize (mMemory [oldest]);
					mMemory.Remove (oldest);
				}
			}
		}

		List<Action<Uri, T>> TakeCallbacks (Uri uri)
		{
			lock (mCallbacks) {
				List<Action<Uri, T>> waiting;
				if (mCallbacks.TryGetValue (uri, out waiting))
					mCallbacks.Remove (uri);
				return waiting ?? new List<Action<Uri, T>> ();
			}
		}

		protected override void OnDownloadCompleted (Uri uri, Stream stream)
		{
			var image = mConverter (stream);
			// A failed conversion is not cached, but waiting callbacks are still called, with
			// null.
			if (image != null)
				Remember (uri, image);
			foreach (var callback in TakeCallbacks (uri))
				callback (uri, image);
		}

		protected override void OnDownloadFailed (Uri uri)
		{
			// Waiting callbacks are dropped without being called.
			TakeCallbacks (uri);
		}
	}
}
