/*
 * Downloads files named by URIs into a per-category folder of the application's isolated storage
 * and hands each one to a subclass as a read stream, with a fixed number of download slots.
 * Requests wait in a list; TryStartTask claims a slot, takes the newest waiting URI and runs
 * Download, whose continuations call NotifyCompleted or NotifyFailed, and those release the slot
 * and try the next request. URIs already on disk skip the download and are delivered from their
 * file. The on-disk index is loaded once by a background task started at construction and again
 * when the app returns to the foreground or the network becomes available. Sets and list are
 * guarded by locking the instance, while the slot count changes through Interlocked.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace IxveZa {
	public abstract class RequestManager {
		const int NUM_DEFAULT_SLOTS = 3;

		public delegate void DownloadCompletedDelegate(Uri uri, Stream stream);
		public delegate void DownloadFailedDelegate(Uri uri);

		
		readonly string mCategory;
		readonly IsolatedStorageFile mStore;

		bool mIsInitialized = false;
		/// <summary>
		/// Free download slots; it may dip below zero for a moment inside TryStartTask before the
		/// claim is undone.
		/// </summary>
		int mSlotsAvailable;

		HashSet<Uri> mCached = new HashSet<Uri>();
		HashSet<Uri> mDownloading = new HashSet<Uri>();
		/// <summary>
		/// Pending requests; TryStartTask takes the last node, so the most recent request starts
		/// first.
		/// </summary>
		LinkedList<Uri> mWaiting = new LinkedList<Uri>();
		
		
		public RequestManager(string category, int nslots = NUM_DEFAULT_SLOTS) {
			if (category == null)
				throw new ArgumentNullException();
			if (nslots <= 0)
				throw new ArgumentOutOfRangeException();

			mCategory = category;
			mSlotsAvailable = nslots;
			mStore = IsolatedStorageFile.GetUserStoreForApplication();
			
			AppServices.AppStateService.StateChange += AppStateService_HandleStateChange;
			PlatformStuff.Network.StateChange += NetworkStuff_HandleStateChange;
			
			// Not awaited; if dependencies are not ready yet, the state change handlers below run
			// initialization again later.
			var tcache = InitCacheAsync();
		}

		bool CheckInitDependencies() {
			bool canInit = AppServices.AppStateService.CanInit(AppRunMode.Foreground, false);
			if(!canInit) Clog.Debug("CheckInitDependencies FAILED!");
			return canInit;
		}

		bool CheckForegroundDependencies() {
			bool canRun = (
					AppServices.AppStateService.CanRun(AppRunMode.Foreground, false) &&
					PlatformStuff.Network.CurrentState == NetworkState.Available
				);
			if(!canRun) Clog.Debug("CheckForegroundDependencies FAILED!");
			return canRun;
		}

		
		void AppStateService_HandleStateChange(object sender, ClServiceStateChangeEventArgs<AppState> e) {
			switch(e.NewState.RunMode) {
				case AppRunMode.Foreground:
					var tcache = InitCacheAsync();
					break;
			}
		}

		void NetworkStuff_HandleStateChange(object sender, ClServiceStateChangeEventArgs<NetworkState> e) {
			switch(e.NewState) {
				case NetworkState.Available:
					var tcache = InitCacheAsync();
					break;
			}
		}
		
		Task InitCacheAsync() {
			return ClTask.Run(delegate {
				if (!CheckInitDependencies())
					return;
				
				lock (this) {
					// The flag keeps the directory scan to a single run even though several events
					// can start this task.
					if (!mIsInitialized) {
						if (!mStore.DirectoryExists(mCategory)) {
							mStore.CreateDirectory(mCategory);
						} else {
							// Cache file names are escaped absolute URIs (see GetFilename), so
							// unescaping the name yields the URI again.
							foreach (var filename in mStore.GetFileNames(Path.Combine(mCategory, "*")))
								mCached.Add(new Uri(Uri.UnescapeDataString(filename)));
						}
						// Requests queued before the index was loaded and already on disk are
						// delivered from their file instead of being downloaded.
						var node = mWaiting.First;
						while (node != null) {
							var uri = node.Value;
							var next = node.Next;
							if (mCached.Contains(uri)) {
								mWaiting.Remove(node);
								Interlocked.Decrement(ref mSlotsAvailable);
								var task = ClTask.Run(delegate { NotifyCompleted(uri); });
							}
							node = next;
						}
						mIsInitialized = true;
					}
				}

				TryStartTask();
			});
		}
		
		public virtual void PurgeCache() {
			lock (this) {
				foreach (var filename in mStore.GetFileNames(Path.Combine(mCategory, "*"))) {
					var path = Path.Combine(mCategory, filename);
					mStore.DeleteFile(path);
				}
				mCached.Clear();
			}
		}
		

		protected void RequestFile(Uri uri) {
			lock(this) {
				// A cached address is entered into mDownloading and takes a slot here, so
				// NotifyCompleted can remove it and release the slot the same way as a finished
				// download.
				if (mCached.Contains(uri) && !mDownloading.Contains(uri)) {
					mDownloading.Add(uri);
					Interlocked.Decrement(ref mSlotsAvailable);
					var task = ClTask.Run(delegate { NotifyCompleted(uri); });
					return;
				}

				if (mDownloading.Contains(uri))
					return;

				// A repeated request is moved to the end of the list, which makes it the next one
				// started.
				var node = mWaiting.FindLast(uri);
				if (node != null)
					mWaiting.Remove(node);
				mWaiting.AddLast(uri);
			}

			TryStartTask();
		}

		protected void TryStartTask() {
			Uri uri;

			if (!CheckForegroundDependencies())
				return;
			
			// Claims a slot; with 0 free the decrement gives -1, so the slot is handed back and
			// nothing starts.
			if (Interlocked.Decrement(ref mSlotsAvailable) < 0) {
				Interlocked.Increment(ref mSlotsAvailable);
				return;
			}

			lock (this) {
				var node = mWaiting.Last;
				if (node == null) {
					// Nothing is waiting, so the claimed slot is returned.
					Interlocked.Increment(ref mSlotsAvailable);
					return;
				}
				mWaiting.Remove(node);
				uri = node.Value;
				mDownloading.Add(uri);
			}

			var t = ClTask.Run(delegate { Download(uri); });
			// Only one of these two continuations runs for a given task, and each path releases
			// the slot taken above.
			t.ContinueWith(delegate { NotifyCompleted(uri); }, TaskContinuationOptions.NotOnFaulted);
			t.ContinueWith(delegate { NotifyFailed(uri); }, TaskContinuationOptions.OnlyOnFaulted);
		}
		
		protected void Download(Uri uri) {
			using (var client = new WebClient()) {
				var filename = GetFilename(uri);
				try {
					using (var fstream = mStore.CreateFile(filename)) {
						var stream = client.OpenRead(uri);
						stream.CopyTo(fstream);
					}
				} catch (Exception e) {
					// Deletes the partial file so a later InitCacheAsync scan does not list it as
					// cached.
					try {
						if (mStore.FileExists(filename))
							mStore.DeleteFile(filename);
					} catch {
					}
					throw e;
				}
			}
		}
		
		protected void NotifyCompleted(Uri uri) {
			try {
				using (var stream = mStore.OpenFile(GetFilename(uri), FileMode.Open, FileAccess.Read, FileShare.Read)) {
					OnDownloadCompleted(uri, stream);
				}
			} catch (Exception e) {
				Clog.Error("RequestManager failed to complete request for {0}: {1}", uri, e.ToString());
				NotifyFailed(uri);
				return;
			}

			lock (this) {
				mCached.Add(uri);
				mDownloading.Remove(uri);
			}

			Interlocked.Increment(ref mSlotsAvailable);
			TryStartTask();
		}

		protected void NotifyFailed(Uri uri) {
			OnDownloadFailed(uri);
			
			lock (this) {
				mDownloading.Remove(uri);
			}

			Interlocked.Increment(ref mSlotsAvailable);
			TryStartTask();
		}

		protected string GetFilename(Uri uri) {
			return Path.Combine(mCategory, Uri.EscapeDataString(uri.AbsoluteUri));
		}
		
		protected abstract void OnDownloadCompleted(Uri uri, Stream stream);
		protected abstract void OnDownloadFailed(Uri uri);
	}
}
