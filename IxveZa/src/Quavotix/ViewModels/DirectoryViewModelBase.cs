using System;
using System.Collections.Generic;
using System.Linq;
using IxveZa;

namespace Quavotix.ViewModels
{
	/// <summary>
	/// Base of the list models: StartPopulateModel loads the entries off the UI thread, sorts them
	/// into sections and raises ModelPopulated on the main thread.
	/// </summary>
	public abstract class DirectoryViewModelBase : ViewModelBase
	{
		protected IDirectoryService directoryService;
		protected bool mEmptyCellAtTop;

		readonly object mPopulateLock = new object();

		protected DirectoryViewModelBase(IDirectoryService directoryService, bool init)
			: base(false)
		{
			this.directoryService = directoryService;
			Entries = new List<DirectoryEntry>();
			AutoRePopulateOnChange = true;
			if (init)
			{
				Init();
			}
		}

		public IList<DirectoryEntry> Entries { get; protected set; }

		public IList<DirectorySection> Sections { get; set; }

		/// <summary>
		/// While set, an initialized model populates again whenever the directory refreshes.
		/// </summary>
		public bool AutoRePopulateOnChange { get; set; }

		public event EventHandler<EventArgs> ModelPopulated;
		public event EventHandler<EventArgs> PopulationError;
		public event EventHandler<EntryUpdateEventArgs> EntriesUpdated;

		protected abstract IEnumerable<DirectoryEntry> LoadEntries(bool resetCache = false);

		protected abstract IList<DirectorySection> GetSortedSections(IList<DirectoryEntry> entries);

		/// <summary>
		/// Populations run one at a time; a failed one raises PopulationError instead.
		/// </summary>
		public void StartPopulateModel(bool resetCache = false)
		{
			ClTask.Run(() =>
			{
				lock (mPopulateLock)
				{
					var entries = LoadEntries(resetCache);
					Entries = entries as IList<DirectoryEntry> ?? entries.ToList();
					Sections = GetSortedSections(Entries);
				}
			}).ContinueWith(t =>
			{
				if (t.IsFaulted)
				{
					AppServices.Log.Error(LogCategory.Ui, "Populating {0} failed: {1}", GetType().Name, t.Exception);
					Raise(PopulationError);
				}
				else
				{
					Raise(ModelPopulated);
				}
			}, AppServices.MainThreadScheduler);
		}

		void Raise(EventHandler<EventArgs> handler)
		{
			if (handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}

		protected void OnEntriesUpdated(EntryUpdateEventArgs args)
		{
			var handler = EntriesUpdated;
			if (handler != null)
			{
				handler(this, args);
			}
		}

		protected override void OnInit()
		{
			base.OnInit();
			directoryService.DataRefresh += HandleDirectoryRefresh;
		}

		protected override void OnDeInit()
		{
			base.OnDeInit();
			directoryService.DataRefresh -= HandleDirectoryRefresh;
		}

		void HandleDirectoryRefresh(object sender, EventArgs e)
		{
			if (AutoRePopulateOnChange)
			{
				StartPopulateModel();
			}
		}
	}
}
