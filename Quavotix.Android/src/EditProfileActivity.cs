/*
 * Shows the current user's own profile as an editable list of sections and lets them replace their
 * profile photo. OnCreate binds a ProfilePageViewModel to a ProfileAdapter, and the header edit
 * and save buttons switch every section between Edit and Readonly mode; save sends the employee
 * rebuilt from the entries to the directory service. A new photo comes from the gallery or the
 * camera, passes through OnActivityResult to CropPhotoActivity and an optional external crop app,
 * and ends in UploadProfilePhoto. The static file fields carry file paths across these activity
 * round trips.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Timers;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using IxveZa;
using Quavotix.ViewModels;
using Java.IO;

namespace Quavotix.Android
{
	[Activity (Label = "EditProfileActivity", WindowSoftInputMode=SoftInput.AdjustPan)]			
	public class EditProfileActivity : BaseActivity
	{
		/// <summary>
		/// Read from the launching Intent in OnCreate; when HideHeaderBackButton is true the header
		/// back button is made invisible.
		/// </summary>
		public class EditProfileActivityArgs
		{
			public bool HideHeaderBackButton;
		}

		/// <summary>
		/// The second argument measures a bitmap as Height × RowBytes, its pixel byte count: 320
		/// rows of 1280 bytes give 409,600.
		/// </summary>
		public ImageRequestManager<Bitmap> ImageManager;
		/// <summary>
		/// Filled from DirectoryViewModel.GetSelf in OnCreate only when still null.
		/// UploadProfilePhoto and EditedUser use this object, while the section list works on a
		/// separate profile from DirectoryService.GetSelf.
		/// </summary>
		public ClEmployee Employee;
		ListView ProfileSectionList;
		ProfileAdapter Adapter;
		ProfilePageViewModel mViewModel;

		/// <summary>
		/// Side length in pixels used to decode previews and as the crop output size. A gallery
		/// photo of exactly this size on both sides skips the crop dialog.
		/// </summary>
		const int PROFILE_DIM = 320;
		/// <summary>
		/// Static so the paths survive while the camera or crop app runs in front, and kept in the
		/// saved state for when the process is killed meanwhile. OnActivityResult for
		/// REQUEST_TAKE_PHOTO and REQUEST_CROP_PHOTO reads these back, so they must be set before
		/// StartActivityForResult.
		/// </summary>
		static Java.IO.File _newPhotoFile;
		static Java.IO.File _croppedPhotoFile;
		/// <summary>
		/// Reassigned by CreateDirectoryForPictures on every GenerateRandomPhotoFile call and not
		/// kept in the saved state.
		/// </summary>
		static Java.IO.File _dir;

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
			// After the process was killed while the camera or crop app ran, the paths come back
			// from the saved state.
			if (bundle != null && _newPhotoFile == null && bundle.GetString ("newPhotoFile") != null)
				_newPhotoFile = new Java.IO.File (bundle.GetString ("newPhotoFile"));
			if (bundle != null && _croppedPhotoFile == null && bundle.GetString ("croppedPhotoFile") != null)
				_croppedPhotoFile = new Java.IO.File (bundle.GetString ("croppedPhotoFile"));

			// Remove the title bar
			RequestWindowFeature(WindowFeatures.NoTitle);

			SetContentView(Resource.Layout.EditProfileLayout);

			// With no args in the intent, arg is null and the back button stays visible.
			var arg = this.Intent.GetObject<EditProfileActivityArgs>();
			if (arg != null && arg.HideHeaderBackButton)
			{
				this.FindViewById<View>(Resource.Id.header_btn_back).Visibility = ViewStates.Invisible;
			}

			if(Employee == null) {
				var vm = new DirectoryViewModel (
					AppServices.DirectoryService, AppServices.PresenceService,
					includeEmployees: true, includeGroups: true, includeFavorites: true, includeZeroState: false);
				Employee = vm.GetSelf ();
			}

			this.ImageManager = new ImageRequestManager<Bitmap>(ImageUtils.ConvertToBitmap, img => img.Height * img.RowBytes);

			var profileImgView = FindViewById<ProfileImageView>(Resource.Id.profile_img);
			profileImgView.ShowPresence = false;
			profileImgView.UpdateEmployee(Employee, true);

			FindViewById<TextView>(Resource.Id.profile_txt_app_version).Text = Platform.AppVersion + " | " + ClEnvironment.Prod.ToString();

			var profileImgUpdateLogo = FindViewById<View> (Resource.Id.profile_img_take_photo);
			// Item indexes map to the array order: 0 opens the picker and 1 the camera. 2
			// ("Cancel") matches neither branch and only closes the dialog.
			profileImgUpdateLogo.Click += (a, e) => {
				var alertDialog = new AlertDialog.Builder (this);
				alertDialog.SetTitle ("Options");
				alertDialog.SetItems (new string[] {
					"Choose existing photo", "Take a new photo", "Cancel"
				}, delegate(object sender, DialogClickEventArgs i) {
					if (i.Which == 0)
					{
						this.SelectPhotoActivity();
					}
					else if (i.Which == 1)
					{
						this.TakePhotoActivity();
					}
				});
				alertDialog.Show ();
			};

			var editButton = FindViewById<Button> (Resource.Id.header_btn_edit);
			editButton.SetTypeface (TypefaceType.Condensed);
			editButton.TextSize = 16;
			editButton.SetTextColor (Resources.GetColor (Resource.Color.grey1));
			// Swaps the header edit button for the save button. The adapter is reloaded so each
			// row is rendered again in its new mode.
			editButton.Click += (a, e) => {
				FindViewById<View>(Resource.Id.edit_button).Visibility = ViewStates.Visible;
				FindViewById<View>(Resource.Id.header_btn_edit).Visibility = ViewStates.Gone;
				foreach (var s in mViewModel.Sections) {
					s.EditMode = EditMode.Edit;
				}
				Adapter.loadData ();
			};

			var saveButton = FindViewById<Button> (Resource.Id.edit_button);
			saveButton.SetTypeface (TypefaceType.BoldCondensed);
			saveButton.TextSize = 18;
			saveButton.SetTextColor (Resources.GetColor (Resource.Color.green));
			// The list returns to read-only before the save finishes. The continuation runs on
			// MainThreadScheduler because it touches the dialog and shows a toast, which tells a
			// failed save from a saved one.
			saveButton.Click += (a, e) => {
				FindViewById<View>(Resource.Id.header_btn_edit).Visibility = ViewStates.Visible;
				FindViewById<View>(Resource.Id.edit_button).Visibility = ViewStates.Gone;
				foreach (var s in mViewModel.Sections) {
					s.EditMode = EditMode.Readonly;
				}
				Adapter.loadData ();
				ShowDialogPrompt (Resources.GetString (Resource.String.profile_saving_spinner_text));
				var employees = new List<ClEmployee>();
				// The edited entries are folded back into one employee, wrapped in a one-item list
				// because SaveAsync takes a list.
				employees.Add (mViewModel.GetEmployeeFromSectionEntries ());
				AppServices.DirectoryService.SaveAsync (employees)
					.ContinueWith (t => {
						DismissDialogPrompt ();
						var toast = Toast.MakeText (this, t.IsFaulted ? "Unable to save profile" : "Profile Saved", ToastLength.Short);
						toast.SetGravity (GravityFlags.Center, 0, 0);
						toast.Show ();
					}, AppServices.MainThreadScheduler);
			};

			SetupHeader ("Edit Profile");

			AppServices.TrackingService.View ("self_profile");
			var profile = AppServices.DirectoryService.GetSelf();
			// mViewModel and Adapter are assigned after the button handlers are attached. The
			// handlers only read them on click, by which time OnCreate has set them.
			this.mViewModel = new ProfilePageViewModel(profile, ProfilePageViewModel.CreateViewMyProfileSections());
			this.ProfileSectionList = FindViewById<ListView>(Resource.Id.profile_section_list);
			this.Adapter = new ProfileAdapter(this, mViewModel);
			Adapter.loadData ();
			this.ProfileSectionList.Adapter = this.Adapter;
			// Logout entries log out, header entries do nothing, and add entries append their
			// section's default entry, then reload so the new row appears.
			this.ProfileSectionList.ItemClick += delegate(object sender, AdapterView.ItemClickEventArgs e) {
				var entry = Adapter[e.Position];
				if(entry is ProfilePageSectionLogoutEntry ) {
					Logout ();
				} else if(entry is ProfilePageSectionHeaderEntry ) {
				} else if(entry is ProfilePageSectionAddEntry) {
					var section = ((ProfilePageSectionAddEntry)entry).Section;
					section.AddEntry(section.CreateDefaultEntry());
					Adapter.loadData ();
				}
			};
		}

		/// <summary>
		/// A path is stored as null when no photo is pending. OnCreate skips null strings, so
		/// nothing is restored for them.
		/// </summary>
		protected override void OnSaveInstanceState (Bundle outState)
		{
			base.OnSaveInstanceState (outState);
			outState.PutString ("newPhotoFile", _newPhotoFile?.Path);
			outState.PutString ("croppedPhotoFile", _croppedPhotoFile?.Path);
		}

		void SelectPhotoActivity()
		{
			var intent = new Intent();
			intent.SetType("image/*");
			intent.SetAction(Intent.ActionGetContent);
			// The chooser's result returns to OnActivityResult under REQUEST_GET_PHOTO, with the
			// picked content URI in data.Data.
			StartActivityForResult(Intent.CreateChooser(intent, "Select photo"), REQUEST_GET_PHOTO);
		}

		void TakePhotoActivity()
		{
			var intent = new Intent(MediaStore.ActionImageCapture);
			intent.PutExtra("android.intent.extras.CAMERA_FACING", 1);
			// The camera writes its full image to this file through ExtraOutput; the result intent
			// is not read for REQUEST_TAKE_PHOTO, only this path.
			_newPhotoFile = GenerateRandomPhotoFile();
			intent.PutExtra(MediaStore.ExtraOutput, global::Android.Net.Uri.FromFile(_newPhotoFile));
			StartActivityForResult(intent, REQUEST_TAKE_PHOTO);
		}

        /// <summary>
        /// The path resolved from the URI is replaced by file when one is passed, as in the camera
        /// case with _newPhotoFile. A known path is decoded from disk; otherwise the URI is read
        /// through the ContentResolver. The preview dialog then either starts an external crop or
        /// uploads the decoded bitmap as it is. Dismissing it without a button ends the flow.
        /// </summary>
        void CropPhotoActivity(global::Android.Net.Uri uri, Java.IO.File file = null)
        {
            string originalPath = ImageUtils.getRealPathFromURI(ContentResolver, uri);
            if (file != null)
                originalPath = file.Path;

            Bitmap bm;
            if (originalPath != null)
                bm = ImageUtils.decodeSampledBitmapFromFile(originalPath, PROFILE_DIM, PROFILE_DIM);
            else
                bm = ImageUtils.decodeSampledBitmapFromUri(ContentResolver, uri, PROFILE_DIM, PROFILE_DIM);
            if (bm == null)
            {
                Toast.MakeText(this, "Unable to process photo", ToastLength.Short).Show();
                return;
            }

            var cropDialog = new AlertDialog.Builder(this);
            cropDialog.SetTitle("Do you want to crop your photo?");
            var view = LayoutInflater.Inflate(Resource.Layout.CropphotoDialogLayout, null);
            var imgView = view.FindViewById<ImageView>(Resource.Id.crop_photoview_image);
            imgView.SetImageBitmap(bm);
            cropDialog.SetView(view);
            cropDialog.SetPositiveButton("Crop photo", delegate(object s, DialogClickEventArgs e)
            {
				// Asks for a 1:1 crop scaled to PROFILE_DIM × PROFILE_DIM. With return-data false,
				// the result is read back from the ExtraOutput file rather than from the result
				// intent.
				var intent = new Intent ("com.android.camera.action.CROP");
				intent.SetDataAndType (uri, "image/*");
				intent.PutExtra ("crop", "true");
				intent.PutExtra ("aspectX", 1);
				intent.PutExtra ("aspectY", 1);
				intent.PutExtra ("scale", true);
				intent.PutExtra ("outputX", PROFILE_DIM);
				intent.PutExtra ("outputY", PROFILE_DIM);
				intent.PutExtra ("return-data", false);
				// Set before StartActivityForResult so the REQUEST_CROP_PHOTO branch can find the
				// file.
				_croppedPhotoFile = GenerateRandomPhotoFile();
				intent.PutExtra (MediaStore.ExtraOutput, global::Android.Net.Uri.FromFile(_croppedPhotoFile));
				StartActivityForResult (Intent.CreateChooser (intent, "Crop photo"), REQUEST_CROP_PHOTO);
			});
            cropDialog.SetNeutralButton("Use as is", delegate(object s, DialogClickEventArgs e)
            {
                UploadProfilePhoto(bm);
            });

            cropDialog.Show();
        }

		/// <summary>
		/// A fresh GUID per file keeps each capture or crop from overwriting an earlier one.
		/// </summary>
		Java.IO.File GenerateRandomPhotoFile()
		{
			CreateDirectoryForPictures ();
			return new Java.IO.File(_dir, string.Format("profile_{0}.jpg", Guid.NewGuid()));
		}

        /// <summary>
        /// The folder sits under the public Pictures directory. Mkdirs also creates missing parent
        /// directories and runs only when the folder does not exist.
        /// </summary>
        void CreateDirectoryForPictures()
		{
			_dir = new Java.IO.File(
				global::Android.OS.Environment.GetExternalStoragePublicDirectory(
					global::Android.OS.Environment.DirectoryPictures), "QuavotixPhoto");
			if (!_dir.Exists())
			{   
				_dir.Mkdirs();
			}
		}
		
		/// <summary>
		/// True when at least one activity resolves the image-capture intent with MatchDefaultOnly;
		/// a null or empty query result gives false.
		/// </summary>
		bool IsThereAnAppToTakePhoto()
		{
			var intent = new Intent(MediaStore.ActionImageCapture);
			IList<ResolveInfo> availableActivities = PackageManager.QueryIntentActivities(intent, PackageInfoFlags.MatchDefaultOnly);
			return availableActivities != null && availableActivities.Count > 0;
		}

        /// <summary>
        /// The view shows a square, rounded version right away, before the upload finishes. The
        /// upload gets the PNG bytes of bm and three bitmaps each made with
        /// Bitmap.CreateBitmap(bm), and the Employee the photo belongs to.
        /// </summary>
        void UploadProfilePhoto(Bitmap bm)
        {
            var iv = FindViewById<ProfileImageView>(Resource.Id.profile_img);
            var roundedBm = ImageUtils.GetRoundedBitmap(ImageUtils.GetSquareBitmap(bm));
            iv.ImageView.SetImageBitmap(roundedBm);

            byte [] squarePhotoBytes;
            using (var stream = new System.IO.MemoryStream())
            {
                // PNG is lossless, so the quality argument of 0 does not reduce the image.
                bm.Compress(Bitmap.CompressFormat.Png, 0, stream);
                squarePhotoBytes = stream.ToArray();
            }

            // The spinner stays up until the onSaved callback dismisses it.
            ShowDialogPrompt(Resources.GetString(Resource.String.profile_saving_spinner_text));
            var largeSquareBitmap = Bitmap.CreateBitmap(bm);
			var smallSquareBitmap = Bitmap.CreateBitmap(bm);
			
			var largeRoundedBitmap = Bitmap.CreateBitmap(bm);
			QuavotixApplication.ImageManager.UploadPhoto(
				Employee,
				largeSquareBitmap: largeSquareBitmap,
				smallSquareBitmap: smallSquareBitmap,
				largeRoundedBitmap: largeRoundedBitmap,
				originalSquarePhotoBytes: squarePhotoBytes, 
				onSaved: () => 
				{
					DismissDialogPrompt();
					var toast = Toast.MakeText(this, "Profile Image Saved", ToastLength.Short);
					toast.SetGravity(GravityFlags.Center, 0, 0);
					toast.Show();
                }
                );
        }
		
		/// <summary>
		/// Photo flow: REQUEST_GET_PHOTO = picked from gallery, REQUEST_TAKE_PHOTO = taken with
		/// camera, REQUEST_CROP_PHOTO = returned from the crop activity. Anything other than
		/// Result.Ok, such as a cancelled picker, camera or cropper, is ignored and the current photo
		/// stays.
		/// </summary>
		protected override void OnActivityResult (int requestCode, Result resultCode, Intent data)
		{
            base.OnActivityResult(requestCode, resultCode, data);
            if (resultCode == Result.Ok)
            {
                // First scenario where we select an existing photo
                if (requestCode == REQUEST_GET_PHOTO)
                {
                    // With InJustDecodeBounds set, DecodeFile reads only the image header and
                    // fills OutWidth and OutHeight without loading pixels. A 320×320 file uploads
                    // directly; a 640×480 file, or a URI with no resolvable path, goes to the crop
                    // dialog.
                    String originalPath = ImageUtils.getRealPathFromURI(ContentResolver, data.Data);
                    if (originalPath != null)
                    {
                        BitmapFactory.Options options = new BitmapFactory.Options();
                        options.InJustDecodeBounds = true;
                        BitmapFactory.DecodeFile(originalPath, options);
                        if (options.OutHeight == PROFILE_DIM && options.OutWidth == PROFILE_DIM)
                        {
                            var bm = ImageUtils.decodeSampledBitmapFromFile(originalPath, PROFILE_DIM, PROFILE_DIM);
                            UploadProfilePhoto(bm);
                        }
                        else
                        {
                            CropPhotoActivity(data.Data);
                        }
                    }
                    else
                    {
                        CropPhotoActivity(data.Data);
                    }
                }
                // Second scenario where we take a photo and then crop it
                else if (requestCode == REQUEST_TAKE_PHOTO)
                {
                    // The broadcast asks the media scanner to index the new file. The file is
                    // passed on so the crop dialog decodes from its known path.
                    Intent mediaScanIntent = new Intent(Intent.ActionMediaScannerScanFile);
                    global::Android.Net.Uri contentUri = global::Android.Net.Uri.FromFile(_newPhotoFile);
                    mediaScanIntent.SetData(contentUri);
                    SendBroadcast(mediaScanIntent);

                    CropPhotoActivity(contentUri, _newPhotoFile);
                }
                // Third scenario where we have just cropped a photo
                else if (requestCode == REQUEST_CROP_PHOTO)
                {
                    // The cropped file is scanned the same way and then decoded from the path set
                    // in CropPhotoActivity.
                    Intent mediaScanIntent = new Intent(Intent.ActionMediaScannerScanFile);
                    global::Android.Net.Uri contentUri = global::Android.Net.Uri.FromFile(_croppedPhotoFile);
                    mediaScanIntent.SetData(contentUri);
                    SendBroadcast(mediaScanIntent);
                    var bm = ImageUtils.decodeSampledBitmapFromFile(_croppedPhotoFile.Path, PROFILE_DIM, PROFILE_DIM);
                    // A crop app that wrote no picture ends the flow with a toast, as in
                    // CropPhotoActivity.
                    if (bm == null)
                    {
                        Toast.MakeText(this, "Unable to process photo", ToastLength.Short).Show();
                        return;
                    }
                    UploadProfilePhoto(bm);
                }
            }
		}
		
		/// <summary>
		/// The cast to ImageView happens before the check, so only a null view is skipped.
		/// employeeId is not used.
		/// </summary>
		void SetBitmap(string employeeId, View view, Bitmap bitmap) {
			var imgView = (ImageView)view;
			if(imgView != null) {
				imgView.SetImageBitmap(bitmap);
			}
		}

		/// <summary>
		/// Copies the status text view into Employee.Status and returns that same object, so the
		/// caller sees the change on Employee itself.
		/// </summary>
		public ClEmployee EditedUser()
		{
			Employee.Status = FindViewById<TextView>(Resource.Id.profile_txt_view_user_status_message).Text;
			return Employee;
		}
	}
}
