using System;
using Android.App;
using Android.OS;
using Android.Content;
using Android.Widget;
using Android.Runtime;
using Android.Views;

using IxveZa;

namespace Quavotix.Android
{
    /// <summary>
    /// Shown for an outdated build; it offers only the download page.
    /// </summary>
    [Activity (Label = "BuildExpiredActivity")]			

	public class BuildExpiredActivity : BaseActivity
	{
		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);

			RequestWindowFeature (WindowFeatures.NoTitle);

			SetContentView (Resource.Layout.BuildExpiredActivity);

			FindViewById<Button> (Resource.Id.Build_Expired_Update_Button).Click += HandleClick; 
		}

		/// <summary>
		/// Opens the download address with whatever app handles the view intent.
		/// </summary>
		void HandleClick (object sender, EventArgs e)
		{
			var uri = ConnectionConsts.AppDownloadUri.ToString();
			var intent = new Intent (Intent.ActionView);
			intent.SetData (global::Android.Net.Uri.Parse (uri));
			StartActivity (intent);
		}

		/// <summary>
		/// Back is swallowed so the user cannot return to the outdated app from here.
		/// </summary>
		public override void OnBackPressed ()
		{
			//Ignore back button on this activity
		}
	}
}
