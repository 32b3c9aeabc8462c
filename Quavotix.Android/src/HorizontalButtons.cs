/*
 * Shows a row of icon-and-title buttons in a single-row grid and raises ItemClicked with the
 * tapped button. HorizontalButtons inflates its layout, hands its button array to
 * HorizontalButtonsAdapter, and sets one column per button. The adapter builds each cell and picks
 * a tinted icon by button type. The same array backs both the adapter and the click handler, so a
 * grid position always indexes the matching button.
 */
using System;
using System.Linq;

using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;

using IxveZa;

namespace Quavotix.Android
{
	public class HorizontalButtons : RelativeLayout
	{
		/// <summary>
		/// Empty by default so the layout-inflation constructors, which never assign it, give an
		/// adapter with a count of zero.
		/// </summary>
		private HorizontalButton[] Buttons = new HorizontalButton[0];

		public HorizontalButtons(Context context, HorizontalButton[] buttons) : base (context)
		{
			// Buttons must be set before Initialize, which hands the array to the adapter; a null
			// array would make the adapter's Count throw.
			Buttons = buttons;
			Initialize ();
		}

		/// <summary>
		/// These constructors, used when the view is inflated from a layout, start with no
		/// buttons.
		/// </summary>
		public HorizontalButtons (Context context, IAttributeSet attrs) : base (context, attrs) {
			Initialize ();
		}

		public HorizontalButtons (Context context, IAttributeSet attrs, int defStyle) : base (context, attrs, defStyle) {
			Initialize ();
		}

		/// <summary>
		/// Raised for every tap, whether or not the button is Enabled; Enabled only changes the
		/// icon color.
		/// </summary>
		public event EventHandler<HorizontalButtonsEventArgs> ItemClicked;

		private void Initialize()
		{						
			var inflater = (LayoutInflater) Context.GetSystemService (Context.LayoutInflaterService);
			inflater.Inflate (Resource.Layout.horizontal_buttons, this, true);

			this.SetBackgroundColor (Resources.GetColor (Resource.Color.background_material_light));

			var gridview = (GridView)FindViewById (Resource.Id.gridview);           
			var adapter = new HorizontalButtonsAdapter(Context, Buttons);
			gridview.Adapter = adapter;
			// One column per button keeps them all on one row, e.g. four buttons give four
			// columns.
			gridview.SetNumColumns (adapter.Count);

			gridview.ItemClick += (sender, e) => {
				if (ItemClicked != null)
					ItemClicked (this, new HorizontalButtonsEventArgs () { Button = Buttons[e.Position] });
			};
		}
	}

	public class HorizontalButtonsAdapter : ArrayAdapter {
		private Context context;
		private HorizontalButton[] buttons;

		/// <summary>
		/// Passes 0 as the layout resource since GetView inflates its own cell layout.
		/// </summary>
		public HorizontalButtonsAdapter(Context context, HorizontalButton[] btn) : base(context, 0)
		{			
			this.context = context;
			this.buttons = btn;
		}

		/// <summary>
		/// Count comes from the array, not from the base adapter, which is given no items.
		/// </summary>
		public override int Count { get { return buttons.Count (); } }

		public override global::Android.Views.View GetView (int position, global::Android.Views.View convertView, ViewGroup parent)
		{	
			var view = convertView;					

			// A recycled convertView is reused, so title and icon are set on every call.
			if (view == null) {
				var inflater = (LayoutInflater) context.GetSystemService (Context.LayoutInflaterService);
				view = inflater.Inflate(Resource.Layout.horizontal_button, parent, false);					
			}						
			((TextView) view.FindViewById (Resource.Id.btn_title)).Text = buttons [position].Text;
			var imgView = (ImageView) view.FindViewById (Resource.Id.btn_icon);				
			imgView.SetImageBitmap (GetBitmapForButtonType (buttons [position]));

			return view;
		}

		private global::Android.Graphics.Bitmap GetBitmapForButtonType(HorizontalButton button)
		{
			// The empty drawable is the fallback for any type without a case below; every call
			// decodes fresh bitmaps, so icons are rebuilt on each GetView.
			var image = global::Android.Graphics.BitmapFactory.DecodeResource (context.Resources, Resource.Drawable.empty);

			switch (button.ButtonType)
			{
			case HorizontalButtonsButtonType.Call:
				image = global::Android.Graphics.BitmapFactory.DecodeResource (context.Resources, Resource.Drawable.horz_call);
				break;
			case HorizontalButtonsButtonType.ConfCall:
				image = global::Android.Graphics.BitmapFactory.DecodeResource (context.Resources, Resource.Drawable.horz_conf_call);
				break;
			case HorizontalButtonsButtonType.Edit:
				image = global::Android.Graphics.BitmapFactory.DecodeResource (context.Resources, Resource.Drawable.horz_edit);
				break;
			case HorizontalButtonsButtonType.Leave:
				image = global::Android.Graphics.BitmapFactory.DecodeResource (context.Resources, Resource.Drawable.horz_leave);
				break;
			case HorizontalButtonsButtonType.Profile:
				image = global::Android.Graphics.BitmapFactory.DecodeResource (context.Resources, Resource.Drawable.horz_profile);
				break;
			// Group members reuse the profile icon.
			case HorizontalButtonsButtonType.GroupMembers:
				image = global::Android.Graphics.BitmapFactory.DecodeResource (context.Resources, Resource.Drawable.horz_profile);
				break;      
			case HorizontalButtonsButtonType.Message:
				image = global::Android.Graphics.BitmapFactory.DecodeResource (context.Resources, Resource.Drawable.horz_msg);
				break;
			case HorizontalButtonsButtonType.PSTN:
				image = global::Android.Graphics.BitmapFactory.DecodeResource (context.Resources, Resource.Drawable.horz_pstn_call);
				break;
			default:
				break;
				
			}					

			// Enabled buttons take the accent color and disabled ones the light grey; the chosen
			// color is applied to the icon through ChangeColorForBitmap.
			var color = context.Resources.GetColor (button.Enabled ? Resource.Color.theme_dark_accent : Resource.Color.light_light_grey_background);
						
			return image.ChangeColorForBitmap (color);
		}
	}
}
