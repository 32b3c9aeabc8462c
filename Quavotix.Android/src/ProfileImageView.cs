/*
 * Shows a person's picture with a small presence dot pinned to the bottom-right corner, both added
 * as children of a RelativeLayout. Every constructor calls Initialize to build the two children,
 * and OnSizeChanged then rescales and moves the dot to match the control's width. UpdateEmployee
 * first shows a default drawable and sets the dot's visibility. It then replaces the picture
 * either with a device-contact thumbnail, read at once, or with a network image whose callback
 * runs on the UI thread and is applied only if the view still shows the same employee.
 */
using System;
using Android.App;
using Android.Content;
using Android.Widget;
using Android.Util;
using Android.Views;
using IxveZa;
using Android.Media;
using Android.Graphics;
using Android.Net;
using Android.Runtime;

namespace Quavotix.Android
{
	public class ProfileImageView : RelativeLayout
	{
		private const string IMAGE_TAG_PREFIX = "img_"; 

		public ImageView ImageView;
		private View presenceDot;
		private Context mContext;
        public bool ShowPresence = true; 

		public ProfileImageView (Context context) : base (context) 
		{
			mContext = context; 
			Initialize (); 
		}

		public ProfileImageView (Context context, IAttributeSet attrs) : base (context, attrs) 
		{
			mContext = context; 
			Initialize (); 
		}

		public ProfileImageView (Context context, IAttributeSet attrs, int defStyle) : base (context, attrs, defStyle) 
		{
			mContext = context; 
			Initialize (); 
		}

		private void Initialize () 
		{
			LayoutParameters = new LayoutParams (LayoutParams.WrapContent, LayoutParams.WrapContent);

			ImageView = new ImageView (mContext);
			ImageView.LayoutParameters = new LayoutParams (LayoutParams.MatchParent, LayoutParams.MatchParent); 
			AddView (ImageView);

			presenceDot = new View (mContext);
			// These fixed 20-pixel size and 3-pixel margins hold only until the first
			// OnSizeChanged recomputes them.
			var presenceDotParams = new LayoutParams (20, 20); 
			presenceDotParams.AddRule (LayoutRules.AlignParentBottom);
			presenceDotParams.AddRule (LayoutRules.AlignParentRight); 
			presenceDotParams.BottomMargin = 3;
			presenceDotParams.RightMargin = 3;
			presenceDot.LayoutParameters = presenceDotParams;
			AddView (presenceDot); 
		}

		protected override void OnSizeChanged (int w, int h, int oldw, int oldh)
		{
			base.OnSizeChanged (w, h, oldw, oldh);

			var presenceDotParams = (LayoutParams) presenceDot.LayoutParameters; 
			// The dot is a fifth of the width, but never below 20 pixels: a width of 200 gives 40,
			// while a width of 80 gives 16, raised to 20.
			int presenceDotWidth = Width / 5;
			if (presenceDotWidth < 20)
			{
				presenceDotWidth = 20;
			}
			presenceDotParams.Width = presenceDotWidth;
			presenceDotParams.Height = presenceDotWidth;
			int contentWidth = Width - PaddingRight - PaddingLeft;
			int radius = contentWidth / 2;

			// With width 100 and no padding, radius is 50 and the dot is 20, so 14.5 - 10 = 4.5
			// truncates to 4, giving a margin of 5. Small widths go negative: width 40 gives -3.
			int dotMargin = (int) (0.29f * radius - presenceDotWidth / 2f) + 1;
			presenceDotParams.BottomMargin = dotMargin;
			presenceDotParams.RightMargin = dotMargin;
			presenceDot.LayoutParameters = presenceDotParams;
		}

		public void UpdateEmployee (ClEmployee employee, bool rounded)
		{
            // The tag records which employee this view shows, so the asynchronous callback below
            // can tell whether a later call replaced it.
            ImageView.Tag = IMAGE_TAG_PREFIX + employee.UniqueHash();

			// by default, we don't have a picture
			if (rounded)
			{
				ImageView.SetImageResource (Resource.Drawable.user_default_rounded);
                if (ShowPresence)
                {
                    ViewHelper.UpdateWithPresence(presenceDot, employee, true); 
                }
                else
                {
                    presenceDot.Visibility = ViewStates.Invisible; 
                }
			}
			else
			{
				ImageView.SetImageResource (Resource.Drawable.user_default_square);
				presenceDot.Visibility = ViewStates.Invisible; 
			}
			// first try to get the image from the device contacts

            if (employee is ClDeviceContact)
            {
                var deviceContact = (ClDeviceContact) employee; 
                var imageUri = deviceContact.Thumb; 
				if (imageUri != null)
				{
					try {
						// Any failure while opening, decoding or squaring the thumbnail is
						// swallowed, leaving the default drawable in place.
						var bitmap = BitmapFactory.DecodeStream (mContext.ContentResolver.OpenInputStream (imageUri));
                        bitmap = ImageUtils.GetSquareBitmap(bitmap);
						if (bitmap != null)
						{
							if (rounded)
							{
								bitmap = ImageUtils.GetRoundedBitmap (bitmap);
							}
							ImageView.SetImageBitmap (bitmap);
						}
					}
					catch {}
				}
            }
            else if (employee.HasImage())
			{
				// otherwise, request from the network
                var tag = ImageView.Tag; 

                QuavotixApplication.ImageManager.RequestImage(new System.Uri(employee.ImageUrl), employee.GetHashCode(), (uri, bitmap) => {
                    ((Activity)mContext).RunOnUiThread(() => {
                        // If UpdateEmployee ran again for another employee before the download
                        // finished, the tag no longer matches and the stale bitmap is dropped.
                        if (ImageView.Tag.Equals(tag) && bitmap != null)
                        {
                            if (rounded)
                            {
                                bitmap = ImageUtils.GetRoundedBitmap(ImageUtils.GetSquareBitmap(bitmap));
                            }
                            ImageView.SetImageBitmap(bitmap);
                        }
                    });
				});
			}
		}

	}
}
