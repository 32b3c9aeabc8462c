using System;
using Android.App;
using Android.Runtime;
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Net;
using Android.Graphics;
using CrittercismAndroid;

using IxveZa;

namespace Quavotix.Android
{
	[Application(Theme="@style/Theme.Quavotix")]
	public class QuavotixApplication : Application
	{
		public QuavotixApplication (IntPtr javaReference, JniHandleOwnership transfer)
			: base (javaReference, transfer)
		{
			
		}

		static QuavotixApplication ()
		{
			buildStaticImageRequestManager();
			ImageManager = new ImageRequestManager<Bitmap> (imageConverter, bitmapSize);
		}

		#region Application Overrides
		public override void OnCreate ()
		{
			base.OnCreate ();
			singleton = this;
			Log.Debug("QUAVOTIX", "QuavotixApplication::OnCreate()");

			Platform.SetAppVersion(BaseContext);
			AppServices.MainThreadInit();
			PlatformStuff.Init(BaseContext);

			AppServices.AppStateService.SetRunMode(AppRunMode.Background);

			StartService(new Intent(this, typeof(QuavotixVOIPService)));

			const string CRITTERCISM_KEY_STAGING = "YOUR_CRITTERCISM_STAGING_APP_ID";
			const string CRITTERCISM_KEY_PROD = "YOUR_CRITTERCISM_PROD_APP_ID";
			var critterCismKey = CRITTERCISM_KEY_STAGING;
			#if DEBUG
			#else
			critterCismKey = CRITTERCISM_KEY_PROD;
			#endif
			Crittercism.Init(ApplicationContext, critterCismKey);
		}
        #endregion

		#region Static Methods
		public static QuavotixApplication getInstance(){
			return singleton;
		}

		internal static QuavotixApplication singleton;

		public static readonly ImageRequestManager<Bitmap> ImageManager;

		public static void acquireCallWakeLock(){
			Log.Debug("QUAVOTIX", "QuavotixApplication::acquireCallWakeLock()");
			if( callWakeLock == null){
				callWakeLock = PowerManager.FromContext(QuavotixApplication.getInstance()).NewWakeLock(WakeLockFlags.Partial, "Quavotix");
				callWakeLock.Acquire();
				QuavotixApplication.getInstance().scheduleShutdownSanityCheck();
			}
		}

		public void scheduleShutdownSanityCheck(){
			Log.Debug("QUAVOTIX", "QuavotixApplication::scheduleShutdownCheck()");
			AlarmManager alarmManager = (AlarmManager)QuavotixApplication.getInstance().GetSystemService (Context.AlarmService);
			Intent i = new Intent(QuavotixApplication.getInstance(), typeof(LockReleaseCheck));
			PendingIntent shutdownSanityCheckAlarmTask = PendingIntent.GetBroadcast(QuavotixApplication.getInstance(), 0, i, 0);
			alarmManager.Set(AlarmType.ElapsedRealtimeWakeup, SystemClock.ElapsedRealtime() + CHECK_CALL_WAKELOCK_INTERVAL, shutdownSanityCheckAlarmTask);
		}

		public static void releaseCallWakeLock(){
			Log.Debug("QUAVOTIX", "QuavotixApplication::releaseCallWakeLock()");
			if( callWakeLock != null ){
				if( callWakeLock.IsHeld )
				{
					callWakeLock.Release();
				}
				callWakeLock = null;
			}
		}
		#endregion

		#region Constants
		const long CHECK_CALL_WAKELOCK_INTERVAL = (30 * 1000);
		#endregion

		#region Private Methods
		static ImageRequestManager<Bitmap>.ImageConverterDelegate imageConverter;

		static int bitmapSize (Bitmap img){
			return img.Height * img.RowBytes;
		}

		static void buildStaticImageRequestManager(){
			if (imageConverter == null) {
				imageConverter = ImageUtils.ConvertToBitmap;
			}
		}
		#endregion

		#region Private Data
		static PowerManager.WakeLock callWakeLock;
		#endregion
	}
}
