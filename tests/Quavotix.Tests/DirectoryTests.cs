using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IxveZa;
using MQTTnet;
using MQTTnet.Server;
using Quavotix.ViewModels;
using SkiaSharp;
using Xunit;

namespace Quavotix.Tests
{
	/// <summary>
	/// The directory's jobs through the services AppServices builds, against the app's backend.
	/// </summary>
	public class DirectoryTests
	{
		/// <summary>
		/// Waits up to 10 s for the directory to reach Loaded. A timeout fails the test.
		/// </summary>
		static IDirectoryService SignIn (string email)
		{
			App.SignIn (email);
			var dir = AppServices.DirectoryService;
			Assert.True (SpinWait.SpinUntil (() => dir.CurrentState == DirectoryServiceState.Loaded, 10000));
			return dir;
		}

		internal static T Populated<T> (T model) where T : DirectoryViewModelBase
		{
			// The handler goes on before StartPopulateModel, so an event raised during that call
			// is not missed. It is never taken off, so each later call on the same model adds one
			// more.
			var done = new ManualResetEventSlim ();
			model.ModelPopulated += (s, e) => done.Set ();
			model.StartPopulateModel ();
			Assert.True (done.Wait (10000));
			return model;
		}

		static ClEmployee Person (IDirectoryService dir, string email) => dir.GetEmployeeByEmail (email);

		// Runs a save that is not awaited and waits for its reply.
		static void Saved (IDirectoryService dir, Action save)
		{
			var done = new ManualResetEventSlim ();
			EventHandler<EmployeeUpdateEventArgs> onSaved = (s, e) => done.Set ();
			dir.AfterEmployeeUpdate += onSaved;
			save ();
			Assert.True (done.Wait (10000));
			dir.AfterEmployeeUpdate -= onSaved;
		}

		static GroupPickerViewModel Picker (IDirectoryService dir) =>
			Populated (new GroupPickerViewModel (dir, AppServices.DeviceContactService, AppServices.InboxService, includeGroups: true));

		/// <summary>
		/// Walks the InnerException chain, for example out of the AggregateException that Wait
		/// throws. Gives null when no exception of type T is found, which is what the NotNull
		/// checks rely on.
		/// </summary>
		static T Inner<T> (Exception e) where T : Exception
		{
			while (e != null && !(e is T))
				e = e.InnerException;
			return (T) e;
		}

		[Fact]
		public void AfterSignInTheDirectoryLoadsPeopleAndRoomsAndASecondLoadComesFromTheCacheFirst ()
		{
			var dir = SignIn ("henry@acme.example");
			var model = Populated (new DirectoryViewModel (dir, AppServices.PresenceService));
			var bob = model.Entries.OfType<EmployeeDirectoryEntry> ().Single (e => e.Employee.EmailAddress == "bob@acme.example").Employee;
			Assert.Equal (("Bob Baker", "Sales Manager"), (bob.GetDisplayName (), bob.Title));
			Assert.Contains ("15550100001", bob.GetPhoneNumbers ().Select (p => p.PhoneNumber));
			Assert.Contains (model.Entries.OfType<GroupDirectoryEntry> (), e => e.Group.Name == "Sales");
			Assert.Contains (model.GetEmployeesForTabType (DirectoryTabType.kDirectoryTabTypeCompany), e => e.Employee.Id == bob.Id);
			Assert.DoesNotContain (dir.GetAllEmployees (), e => e.EmailAddress == "gina@globex.example");
			Assert.Equal ("henry@acme.example", dir.GetSelf ().EmailAddress);

			var states = new List<DirectoryServiceState> ();
			// StateChange may fire off the test thread, so the list is locked.
			EventHandler<ClServiceStateChangeEventArgs<DirectoryServiceState>> record = (s, e) => { lock (states) states.Add (e.NewState); };
			dir.StateChange += record;
			AppServices.Logout ();
			SignIn ("henry@acme.example");
			dir.StateChange -= record;
			// A sign-in after logout shows the cached copy before the fresh one.
			Assert.Equal (new[] { DirectoryServiceState.Uninitialized, DirectoryServiceState.LoadedFromCache, DirectoryServiceState.Loaded }, states);

			// A patch whose file can't be written (a folder is in its way) is dropped; the next still loads.
			Func<VersionedFileCache> cache = () => CacheManager.CreateVersionedFileCache (AppServices.AuthService.User, "patches");
			Func<VersionedFileCache, string> load = c => { var s = ""; c.Load ((m, url, r) => { s += r.ReadToEnd (); return true; }); return s; };
			var store = System.IO.IsolatedStorage.IsolatedStorageFile.GetUserStoreForApplication ();
			var patches = cache ();
			load (patches);
			patches.StoreBaseline (CacheIndex.Entry.HttpMethod.GET, "/a", "A");
			// A folder at the patch file's path makes the "/b" write fail. It is removed before
			// "/c" is stored.
			store.CreateDirectory ("Prod/patches_1_1");
			patches.StorePatch (CacheIndex.Entry.HttpMethod.GET, "/b", "B");
			store.DeleteDirectory ("Prod/patches_1_1");
			patches.StorePatch (CacheIndex.Entry.HttpMethod.GET, "/c", "C");
			// A fresh cache reads the baseline and the one stored patch, "A" + "C", with "B"
			// missing.
			Assert.Equal ("AC", load (cache ()));
		}
	
		[Fact]
		public void PeopleAndRoomsAreFoundByPartOfTheirNameAndAnEmptyQueryGivesTheFullList ()
		{
			var dir = SignIn ("bob@acme.example");
			var picker = Picker (dir);
			var full = picker.Sections;

			// A search overtaken by the next keystroke ends without error.
			var overtaken = picker.FilterBy ("cl");
			picker.FilterBy ("cla").Wait ();
			// The newer search is awaited first, so the overtaken one ends after it.
			overtaken.Wait ();
			Assert.Equal (new[] { "Carol Clark" }, picker.Sections.Single ().Entries.Select (e => ((ClEntity) e.Object).GetDisplayName ()));
			picker.FilterBy ("ale").Wait ();
			var sales = (GroupDirectoryEntry) picker.Sections.Single ().Entries.Single ();
			Assert.Equal ("Sales", sales.Group.Name);
			// With a room picked, a term matching no one still offers the typed address.
			picker.AddSelected (sales);
			picker.FilterBy ("xavier").Wait ();
			Assert.Equal ("xavier@acme.example", ((InviteDirectoryEntry) picker.Sections.Single ().Entries.Single ()).Employee.EmailAddress);

			picker.FilterBy ("").Wait ();
			// An empty query brings back the very same Sections object, not a rebuilt one.
			Assert.Same (full, picker.Sections);
			Assert.Contains (picker.Entries, e => e.Object is ClEmployee p && p.EmailAddress == "dave@acme.example");
		}

		[Fact]
		public void SectionsComeRoomsFirstWithPeopleByNameAndSearchMatchesNameStartsAndRoomNameParts ()
		{
			var dir = SignIn ("dave@acme.example");
			var titles = Populated (new DirectoryViewModel (dir, AppServices.PresenceService)).Sections.Select (x => x.Title).ToList ();
			// Suggestions may or may not be shown, so it is left out of the order check.
			Assert.Equal (new[] { "My Rooms", "Other Rooms", "Contacts" }, titles.Where (t => t != "Suggestions"));
			var people = Populated (new DirectoryViewModel (dir, AppServices.PresenceService)).Sections.Last ().Entries.Select (e => ((ClEmployee) e.Object).GetDisplayName ()).ToList ();
			// Contacts are in current-culture order, ignoring case.
			Assert.Equal (people.OrderBy (n => n, StringComparer.CurrentCultureIgnoreCase), people);

			var search = new SearchViewModel (dir, true, true);
			Func<string, IEnumerable<string>> find = term => search.StartSearch (term).Result.Select (e => ((ClEntity) e.Object).GetDisplayName ());
			Assert.Contains ("Carol Clark", find ("cl"));
			// People match only at the start of a name part, so "lark" misses Clark. Rooms match
			// any part, so "unc" finds Lunch.
			Assert.DoesNotContain ("Carol Clark", find ("lark"));
			Assert.Contains ("Lunch", find ("unc"));
		}

		[Fact]
		public void AFavouriteLeadsTheDirectoryUntilItIsUnmarked ()
		{
			var dir = SignIn ("nina@acme.example");
			var model = Populated (new DirectoryViewModel (dir, AppServices.PresenceService));
			var dave = Person (dir, "dave@acme.example");

			Saved (dir, () => model.SetFavorite (dave, true));
			// The same model is populated again, so it must rebuild with the saved favourite.
			var first = Populated (model).Sections[0];
			Assert.IsType<FavoritesSection> (first);
			Assert.Equal (dave.Id, ((EmployeeDirectoryEntry) first.Entries.Single ()).Employee.Id);
			// With both flags false, the favourites section is all that is left.
			Assert.IsType<FavoritesSection> (Populated (new DirectoryViewModel (dir, AppServices.PresenceService, false, false)).Sections.Single ());

			Saved (dir, () => model.SetFavorite (dave, false));
			Assert.DoesNotContain (Populated (model).Sections, x => x is FavoritesSection);
		}

		[Fact]
		public void AProfileEditIsSavedAndReadBackAndAStaleSaveGetsTheConflict ()
		{
			var dir = SignIn ("olga@acme.example");
			var profile = new ProfilePageViewModel (dir.GetSelf (), ProfilePageViewModel.CreateViewMyProfileSections ());
			profile.Sections.SelectMany (x => x.DataEntries).Single (e => e.Type == "title").Value = "Buyer";
			var phones = profile.Sections.Single (x => x.Type == ProfilePageSectionType.Phone);
			var phone = phones.CreateDefaultEntry ();
			(phone.Name, phone.Value) = ("Desk", "+15550100177");
			phones.AddEntry (phone);
			var edited = profile.GetEmployeeFromSectionEntries ();
			dir.SaveAsync (new List<ClEmployee> { edited }).Wait ();

			dir.RefreshDataAsync ().Wait ();
			var self = dir.GetSelf ();
			Assert.Equal ("Buyer", self.Title);
			Assert.Equal (("Desk", "+15550100177"), (self.PhoneNumberList.Single ()["label"], self.PhoneNumberList.Single ()["value"]));

			using (var other = new Peer ("olga@acme.example"))
				Assert.Equal ("Head Buyer", other.Do ("settitle Head Buyer"));
			edited.Title = "Chief Buyer";
			// Wait wraps the failure, so the conflict is looked for along the inner chain.
			Assert.NotNull (Inner<UpdateConflict> (Assert.ThrowsAny<Exception> (() => dir.SaveAsync (new List<ClEmployee> { edited }).Wait ())));
			dir.RefreshDataAsync ().Wait ();
			Assert.Equal ("Head Buyer", dir.GetSelf ().Title);
		}

		[Fact]
		public void AnUploadedPhotoBecomesTheProfilesImage ()
		{
			var dir = SignIn ("paul@acme.example");
			dir.UploadPhotoAsync (dir.GetSelf (), new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 1, 2, 3, 4 }).Wait ();

			Assert.True (dir.GetSelf ().HasImage ());
		}

		[Fact]
		public void PhotosThatDoNotDecodeOrFailTheirHandlerGiveBackTheirDownloadSlots ()
		{
			SignIn ("paul@acme.example");
			// The manager acts differently in the background, as the last part of this test shows.
			AppServices.AppStateService.SetRunMode (AppRunMode.Foreground);
			var folder = Phones.NewDataFolder ();
			// Each file holds its own name as text, so a good decode gives back the name.
			Func<string, Uri> photo = name => { var p = System.IO.Path.Combine (folder, name); System.IO.File.WriteAllText (p, name); return new Uri (p); };
			int running = 0, most = 0, bad = 0;
			ImageRequestManager<string>.ImageConverterDelegate decode = s => {
				var text = new System.IO.StreamReader (s).ReadToEnd ();
				if (text == "broken")
					return null;
				if (text.StartsWith ("bad")) {
					Interlocked.Increment (ref bad);
					throw new System.IO.InvalidDataException ();
				}
				// The lock guards running and most across decoder threads. The 300 ms sleep makes
				// the decodes overlap so the peak can be seen.
				lock (folder) most = Math.Max (most, ++running);
				Thread.Sleep (300);
				lock (folder) running--;
				return text;
			};
			var images = new ImageRequestManager<string> (decode, t => t.Length);
			// The manager makes its folder in the background first.
			App.Until (() => System.IO.IsolatedStorage.IsolatedStorageFile.GetUserStoreForApplication ().DirectoryExists ("images"), () => "images folder");
			Func<Uri, Task<string>> get = uri => Get (images, uri);
			// Each request of a photo that does not decode reads it from the file cache again (once
			// the last reading is done with).
			var broken = photo ("broken");
			for (int i = 0; i < 3; i++) {
				Assert.True (get (broken).Wait (5000));
				Thread.Sleep (200);
			}
			for (int i = 0; i < 3; i++)
				get (photo ("bad" + i));
			// All three failing decodes must have run before the count below. If any kept its
			// slot, fewer than three would be left.
			App.Until (() => bad == 3, () => "bad: " + bad);
			// Three at a time, as many as the manager's slots.
			Assert.True (Task.WaitAll (Enumerable.Range (0, 6).Select (i => get (photo ("photo" + i))).ToArray (), 10000));
			// A peak of 3 shows every slot came back after the broken and bad photos.
			Assert.Equal (3, most);

			// A manager made in the background (the app restarted there) serves every cached photo
			// asked for before its folder scan from the cache once the app is in front, even when
			// the photos can no longer be fetched.
			AppServices.AppStateService.SetRunMode (AppRunMode.Background);
			var again = new ImageRequestManager<string> (decode, t => t.Length);
			var cached = Enumerable.Range (0, 2).Select (i => photo ("photo" + i)).ToList ();
			// The files are gone, so photo0 and photo1 can only come from the cache.
			cached.ForEach (uri => System.IO.File.Delete (uri.LocalPath));
			var served = cached.Select (uri => Get (again, uri)).ToArray ();
			AppServices.AppStateService.SetRunMode (AppRunMode.Foreground);
			Assert.True (Task.WaitAll (served, 5000));
			Assert.Equal (new[] { "photo0", "photo1" }, served.Select (t => t.Result));
		}

		static Task<string> Get (ImageRequestManager<string> images, Uri uri)
		{
			var got = new TaskCompletionSource<string> ();
			// TrySetResult keeps the first image given; any later callback is ignored.
			images.RequestImage (uri, 0, (u, t) => got.TrySetResult (t));
			return got.Task;
		}

		[Fact]
		public void ARoomIsCreatedRenamedItsMembersAndOwnersChangedAndAPublicRoomJoinedAndLeft ()
		{
			var dir = SignIn ("quinn@acme.example");
			var self = dir.GetSelf ();
			var (alice, bob, carol, dave) = (Person (dir, "alice@acme.example"), Person (dir, "bob@acme.example"), Person (dir, "carol@acme.example"), Person (dir, "dave@acme.example"));
			var room = new GroupManager (new ClGroup (ClGroupType.Private, false));
			room.Group.Name = "Deals";
			room.Owners.Add (self);
			room.Members.AddRange (new[] { carol, dave });
			room.CreateGroupAsync ().Wait ();
			// The creator, added only as an owner, is listed first among the members.
			Assert.Equal (new[] { self.Id, carol.Id, dave.Id }, room.Members.Select (e => e.Id));
			Assert.True (room.IsOwner (self) && room.IsMember (self));

			room.Group.Name = "Big Deals";
			room.SaveGroupAttributesAsync ().Wait ();
			room.Owners.Add (alice);
			room.Members.Add (bob);
			room.Members.Remove (dave);
			room.SaveGroupMembersAsync ().Wait ();
			Assert.Equal ("Big Deals", dir.GetGroup (room.Group.Id).Name);
			// An owner counts as a member: alice, added only to Owners, is listed before bob.
			Assert.Equal (new[] { self.Id, carol.Id, alice.Id, bob.Id }, room.Members.Select (e => e.Id));
			Assert.True (room.IsOwner (alice) && !room.IsOwner (bob));
			room.Members.Remove (alice);
			room.SaveGroupMembersAsync ().Wait ();
			Assert.Equal (new[] { self.Id, carol.Id, bob.Id }, room.Members.Select (e => e.Id));
			// Removing alice as a member also ends her ownership.
			Assert.False (room.IsOwner (alice));

			var lunch = new GroupManager (dir.GetAllGroups ().Single (g => g.Name == "Lunch"));
			lunch.JoinAsync ().Wait ();
			Assert.Contains (dir.GetGroups (self.Id), g => g.Name == "Lunch");
			// Refresh reloads the group after the join before it is edited.
			lunch.Refresh ();
			// A plain member may add members but not owners.
			lunch.Owners.Add (alice);
			Assert.Throws<InvalidOperationException> (() => lunch.SaveGroupMembersAsync ().Wait ());
			lunch.LeaveAsync ().Wait ();
			Assert.DoesNotContain (dir.GetGroups (self.Id), g => g.Name == "Lunch");

			var copy = new GroupManager (new ClGroup (ClGroupType.Private, false));
			copy.Group.Name = "big deals";
			copy.Owners.Add (self);
			// Names are compared without case, so "big deals" clashes with "Big Deals".
			Assert.Equal (GroupExceptionReason.DuplicateName, Inner<GroupException> (Assert.ThrowsAny<Exception> (() => copy.CreateGroupAsync ().Wait ())).Reason);
			// The copy keeps the directory's own group unchanged. quinn does not own Sales.
			var sales = dir.GetAllGroups ().Single (g => g.Name == "Sales").Copy ();
			sales.Name = "Sails";
			Assert.Equal (GroupExceptionReason.MustBeOwner, Inner<GroupException> (Assert.ThrowsAny<Exception> (() => dir.SaveGroupAttributesAsync (sales).Wait ())).Reason);

			// The server refusing a members save fails the save.
			var adhoc = new GroupManager (new ClGroup (ClGroupType.AdHoc, false));
			adhoc.Owners.Add (self);
			adhoc.Members.Add (carol);
			adhoc.CreateGroupAsync ().Wait ();
			adhoc.Members.Add (bob);
			Assert.Equal (GroupExceptionReason.CantChangeAdhoc, Inner<GroupException> (Assert.ThrowsAny<Exception> (() => adhoc.SaveGroupMembersAsync ().Wait ())).Reason);
		}

		[Fact]
		public void ACoworkerAndDeviceContactsAreInvited ()
		{
			var dir = SignIn ("rita@acme.example");
			var picker = Picker (dir);
			var typed = picker.StartSearch ("zoe", true).Result.OfType<InviteDirectoryEntry> ().Single ().Employee;
			// A bare name that matches no one is offered as an address in acme.example.
			Assert.Equal ("zoe@acme.example", typed.EmailAddress);
			// As MainActivity starts the device's address book (App gave it Sam and Tess).
			AppServices.DeviceContactService.Init (global::Android.App.Application.Context.ContentResolver);
			var contacts = AppServices.DeviceContactService.GetDeviceContacts ().ToList ();
			var contact = contacts.Single (c => c.FirstName == "Sam");
			var phoneOnly = contacts.Single (c => c.FirstName == "Tess");
			// A picked contact's domain completes a typed partial one; a picked phone-only contact has none.
			picker.AddSelected (new InviteDirectoryEntry (contact));
			picker.AddSelected (new InviteDirectoryEntry (phoneOnly));
			// Sam's initech.example completes "ann@ini". Tess adds no domain.
			Assert.Equal ("ann@initech.example", picker.StartSearch ("ann@ini", true).Result.OfType<InviteDirectoryEntry> ().Single ().Employee.EmailAddress);
			dir.InviteAsync (new List<ClEmployee> { typed, contact, phoneOnly }, "Join us").Wait ();

			// The backend serves requests on other threads, so its store is read under its lock.
			lock (App.Backend.Store)
				Assert.Equal (new[] { "zoe@acme.example", "sam@initech.example", "+15550300001" },
					App.Backend.Store.Invites.Where (i => i.From == dir.GetSelf ().Id).Select (i => i.To));
			// The invited are in the inviter's directory at once, with no sync notice of one's own change.
			Assert.False (Person (dir, "zoe@acme.example").IsConfirmed);
			Assert.Equal ("Sam", Person (dir, "sam@initech.example").FirstName);
			// Outside contacts are listed, the phone-only invitee (no address) among them.
			Assert.Contains (Populated (new DirectoryViewModel (dir, null)).GetEmployeesForTabType (DirectoryTabType.kDirectoryTabTypeOther), e => e.Employee.EmailAddress == "sam@initech.example");
			// The contacts of Sam's domain go up; Tess, who has only a phone number, is passed over.
			Saved (dir, () => AppServices.DeviceContactService.UploadDomainContacts (contact));
		}

		[Fact]
		public void AChangeByOneUserReachesAnotherUsersDirectoryThroughTheSyncTopic ()
		{
			using (var peer = new Peer ("sara@acme.example")) {
				Assert.Equal ("Online", peer.Do ("foreground"));
				var dir = SignIn ("tom@acme.example");
				var room = new GroupManager (new ClGroup (ClGroupType.Global, false));
				room.Group.Name = "Ops";
				room.Owners.Add (dir.GetSelf ());
				room.CreateGroupAsync ().Wait ();
				room.Group.Name = "Ops Desk";
				room.SaveGroupAttributesAsync ().Wait ();
				var self = dir.GetSelf ().Copy ();
				self.Title = "Operator";
				dir.SaveAsync (new List<ClEmployee> { self }).Wait ();

				Assert.Equal ("Ops Desk", peer.Do ($"room {room.Group.Id} Ops Desk"));
				Assert.Equal ("Operator", peer.Do ("title tom@acme.example Operator"));
			}
		}

		[Fact]
		public void ARoomMadeFromTheSideMenuOpensItsChatAndAConferenceInviteThereKeepsThePhoneInTheForeground ()
		{
			var data = Phones.NewDataFolder ();
			// The first run stops at the code screen. The second run goes on with the same data
			// folder and the code the backend sent.
			Phones.Run (data, "", "type emailEditText greg@acme.example", "tap okButton", "wait 1000");
			var presence = new List<string> ();
			Func<InterceptingPublishEventArgs, Task> watch = e => {
				if (e.ApplicationMessage.Topic.StartsWith ("/clem/pres/"))
					lock (presence)
						presence.Add (e.ApplicationMessage.ConvertPayloadToString ());
				return Task.CompletedTask;
			};
			// The broker is shared, so the handler is removed in the finally block.
			Phones.Backend.Mqtt.InterceptingPublishAsync += watch;
			try {
				var output = Phones.Run (data, "", "type pinEditText " + Phones.Backend.LastLoginCode ("greg@acme.example"), "tap okButton", "wait 2000",
					"tap Nux_Welcome_Button", "tap Nux_Invite_Skip_Button", "tap toggle_side_menu", "tap SideMenuCreateRoom", "type edtGroupTitle Retro", "tap btnCreateNetGroup", "tap list 0",
					"tap contact_search_list_done_btn", "wait 1000",
					"tap header", "tap conference_start", "tap video_call_invite", "tap list 1", "tap contact_search_list_done_btn", "wait 4000");
				Assert.Contains ("headerTitleCtrl TextView \"Retro\"", output);
				// The invite's progress dialog, shown over the conference screen, is not leaving the app: no Away (4).
				lock (presence) {
					Assert.Contains (presence, p => p.Contains ("\"s\":2"));
					Assert.DoesNotContain (presence, p => p.Contains ("\"s\":4"));
				}
			} finally {
				Phones.Backend.Mqtt.InterceptingPublishAsync -= watch;
			}
		}

		[Fact]
		public void TheTitleOfAPrivateChatOpensThePeersProfile ()
		{
			var data = Phones.NewDataFolder ();
			Phones.Run (data, "", "type emailEditText hal@acme.example", "tap okButton", "wait 1000");
			var output = Phones.Run (data, "", "type pinEditText " + Phones.Backend.LastLoginCode ("hal@acme.example"), "tap okButton", "wait 2000",
				"tap Nux_Welcome_Button", "tap Nux_Invite_Skip_Button", "tap inbox_action_chat", "tap list 0", "tap contact_search_list_done_btn", "wait 1000", "tap chat_title");
			Assert.Contains ("chat_title TextView \"Alice Adams\"", output);
			Assert.StartsWith ("== UserProfileActivity", Phones.LastScreen (output));
			Assert.Contains ("employee_emailTextView TextView \"alice@acme.example\"", Phones.LastScreen (output));
			Assert.Contains ("employee_phoneTextView TextView \"+1 555-010-0002\"", Phones.LastScreen (output));
		}

		[Fact]
		public void ARoomsOwnerRenamesItAndChangesItsMembersOnTheRoomScreen ()
		{
			var data = Phones.NewDataFolder ();
			Phones.Run (data, "", "type emailEditText ned@acme.example", "tap okButton", "wait 1000");
			var output = Phones.Run (data, "", "type pinEditText " + Phones.Backend.LastLoginCode ("ned@acme.example"), "tap okButton", "wait 2000",
				"tap Nux_Welcome_Button", "tap Nux_Invite_Skip_Button", "tap toggle_side_menu", "tap SideMenuCreateRoom", "type edtGroupTitle Plans",
				"tap btnCreateNetGroup", "tap list 0", "tap contact_search_list_done_btn", "wait 1000",
				"tap chat_title", "type groupNameEditText Big Plans", "tap groupSaveButton", "wait 1000",
				"tap chat_title", "tap groupMembersButton", "tap list 1", "tap contact_search_list_done_btn", "wait 1000");
			Assert.Contains ("chat_title TextView \"Big Plans\"", Phones.LastScreen (output));
			lock (Phones.Backend.Store)
				Assert.Equal (3, Phones.Backend.Store.Groups.Single (g => g.Name == "Big Plans").Members.Count);
		}

		[Fact]
		public void AGalleryPhotoIsDecodedAtTheSizeThatCoversTheSlotAndSavedAsTheProfilePicture ()
		{
			var data = Phones.NewDataFolder ();
			var photo = System.IO.Path.Combine (data, "beach.png");
			using (var bitmap = new SKBitmap (1000, 750))
			using (var file = System.IO.File.Create (photo))
				bitmap.Encode (file, SKEncodedImageFormat.Png, 100);
			var notes = System.IO.Path.Combine (data, "notes.txt");
			System.IO.File.WriteAllText (notes, "no picture");
			var output = Phones.Run (data, "--account uma@acme.example", "tap googleAccountsList 0", "wait 1500",
				"tap Nux_Welcome_Button", "tap Nux_Invite_Skip_Button", "tap toggle_side_menu", "tap SideMenuProfile", "tap profile_img_take_photo", "dialog 0", "answer " + photo, "dialog neutral", "wait 1500",
				"tap profile_img_take_photo", "dialog 1", "answer " + photo, "dialog positive", "answer " + notes);
			Assert.Contains ("toast: Profile Image Saved", output);
			// A crop that gave back no picture is told, not uploaded.
			Assert.Contains ("toast: Unable to process photo", output);
			Assert.DoesNotContain ("crash:", output);
			var store = Phones.Backend.Store;
			lock (store) {
				var uma = store.Employees.Single (e => e.Email == "uma@acme.example");
				var saved = SKBitmap.DecodeBounds (store.Files.First (f => f.Key.StartsWith ($"users/{uma.Id}_")).Value);
				// The 1000×750 photo is stored at half size, 500×375, keeping its 4:3 shape.
				Assert.Equal ((500, 375), (saved.Width, saved.Height));
			}
		}

		[Fact]
		public void TheLocalPageGetsAnEmployeeByIdAndAnyOtherRequestIsAnsweredTrue ()
		{
			var alice = Person (SignIn ("bob@acme.example"), "alice@acme.example");
			var port = LocalHostListener.Instance.Init ();
			using var http = new System.Net.Http.HttpClient { BaseAddress = new Uri ($"http://127.0.0.1:{port}/"), Timeout = TimeSpan.FromSeconds (10) };
			Func<string, string> get = url => http.GetStringAsync (url).Result;

			Assert.Contains ("\"alice@acme.example\"", get ($"/?action=get&type=Employee&id={alice.Id}"));
			// An id that is not a number, a missing id, or another path all answer "true".
			Assert.Equal ("true", get ("/?action=get&type=Employee&id=abc"));
			Assert.Equal ("true", get ("/?action=get&type=Employee"));
			Assert.Equal ("true", get ("/index.html"));
		}
	}
}
