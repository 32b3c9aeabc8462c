/*
 * Renders one profile entry as a row inside a RelativeLayout inflated from ProfilePageEntryLayout.
 * RenderEntry binds an entry, showing either its plain value or an edit box, plus a delete button
 * and a label spinner when the entry allows them in edit mode. Edits go straight back into the
 * bound entry: typed text into Value and a chosen label into Name. The delete button raises
 * RemoveEntry for the owning adapter to handle.
 */
using System;
using Android.Widget;
using Android.Content;
using Android.Util;
using Android.Views;
using Quavotix.ViewModels;
using Android.Text;
using System.Linq;
using Android.App;
using System.Collections.Generic;

namespace Quavotix.Android
{
	internal class ProfileEntryView: RelativeLayout
	{
		private Context mContext;
		private ProfilePageSectionEntry mCurrentEntry;
		/// <summary>
		/// Always the last spinner item, and choosing it opens a dialog for a free-text label; a
		/// name equal to this text does the same.
		/// </summary>
		private static string CustomLabelString = "Custom";

		public ProfileEntryView (Context context) : base (context)
		{
			mContext = context;
			Initialize ();
		}

		public ProfileEntryView (Context context, IAttributeSet attrs) : base (context, attrs)
		{
			mContext = context;
			Initialize ();
		}

		public ProfileEntryView (Context context, IAttributeSet attrs, int defStyle) : base (context, attrs, defStyle)
		{
			mContext = context;
			Initialize ();
		}

		public ProfilePageSectionEntry Entry
		{
			get{ return mCurrentEntry; }
		}

		public event EventHandler<EventArgs> RemoveEntry;

		void Initialize ()
		{
			Inflate (mContext, Resource.Layout.ProfilePageEntryLayout, this);

		}
		public void RenderEntry (ProfilePageSectionEntry entry)
		{
			// Stored before any text is set: on a reused view the text handler from an earlier
			// render is still attached, and setting the edit box text below fires it, so it must
			// write into this entry, with its own value.
			mCurrentEntry = entry;

			TextView nameView = FindViewById<TextView> (Resource.Id.ProfilePageEntryName);
			Spinner  nameSpinnerView = FindViewById<Spinner> (Resource.Id.ProfilePageEntryNameSpinner);
			TextView valueView = FindViewById<TextView> (Resource.Id.ProfilePageEntryValue);
			TextView valueEditTextView = FindViewById<TextView> (Resource.Id.ProfilePageEntryValueEditText);
			valueEditTextView.SetTypeface (TypefaceType.Bold);	
			valueEditTextView.SetTextColor(Resources.GetColor(Resource.Color.ProfilePageContentGray));

			View deleteView = FindViewById<View>(Resource.Id.ProfilePageEntryDeleteButton);

			SetBackgroundColor(Resources.GetColor(Resource.Color.ProfilePageEntryBackground));

			nameView.SetTypeface (TypefaceType.Bold);
			nameView.Text = entry.Name;
			nameView.TextSize = 14;
			nameView.SetTextColor(Resources.GetColor (Resource.Color.ProfilePageContentGray));

			valueView.SetTypeface (TypefaceType.Regular);
			valueView.Text = entry.Value;
			valueView.TextSize = 14;

			valueEditTextView.Text = entry.Value;
			valueEditTextView.Hint = entry.Placeholder;

			// Only one of the plain value and the edit box is shown; the input type follows
			// KeyboardType, falling back to plain text.
			if (entry.IsCurrentlyEditable)
			{
				valueView.Visibility = ViewStates.Gone;
				valueEditTextView.Visibility = ViewStates.Visible;

				if (entry.KeyboardType == KeyboardType.Email)
				{
					valueEditTextView.InputType = InputTypes.ClassText | InputTypes.TextVariationEmailAddress;
				}
				else if(entry.KeyboardType == KeyboardType.Number)
				{
					valueEditTextView.InputType = InputTypes.ClassPhone;
				}
				else
				{
					valueEditTextView.InputType = InputTypes.ClassText;
				}

				// Detaching before attaching keeps one subscription even though RenderEntry runs
				// on every reuse.
				valueEditTextView.TextChanged -= HandleTextChanged;
				valueEditTextView.TextChanged += HandleTextChanged;
			}
			else
			{
				valueView.Visibility = ViewStates.Visible;
				valueEditTextView.Visibility = ViewStates.Gone;
			}

			// Deleting is offered only while the entry is both deletable and in edit mode.
			if (entry.IsDeletable && entry.IsCurrentlyEditable)
			{
				deleteView.Visibility = ViewStates.Visible;
				deleteView.Click -= HandleRemoveClicked;
				deleteView.Click += HandleRemoveClicked;
			}
			else
			{
				deleteView.Visibility = ViewStates.Gone;
			}

			if (entry.IsLabelEditable && entry.IsCurrentlyEditable)
			{
				//show the spinner view
				nameSpinnerView.Visibility = ViewStates.Visible;
				nameView.Visibility = ViewStates.Gone;

				//populate the spinner with content
				SetSpinnerValues();

				nameSpinnerView.ItemSelected -= HandleItemSelected;
				nameSpinnerView.ItemSelected += HandleItemSelected;
			}
			else
			{
				nameSpinnerView.Visibility = ViewStates.Gone;
				nameView.Visibility        = ViewStates.Visible;
			}
		}

		private void HandleRemoveClicked (object sender, EventArgs e)
		{
			if (RemoveEntry != null)
			{
				RemoveEntry(this, EventArgs.Empty);
			}
		}
		/// <summary>
		/// Builds the label choices: the suggestions, then the current name if non-empty and
		/// missing from them, then the custom option. With suggestions Work and Home and name
		/// Mobile, the items are Work, Home, Mobile, Custom and position 2 is selected; with an
		/// empty name, position 0 is selected.
		/// </summary>
		private void SetSpinnerValues()
		{
			Spinner      nameSpinnerView = FindViewById<Spinner> (Resource.Id.ProfilePageEntryNameSpinner);
			ProfilePageSectionEntry entry = mCurrentEntry;
			List<String> data = entry.EntryLabelSuggestions.ToList();
			int selectedPosition = 0;
			if (!String.IsNullOrEmpty(entry.Name))
			{
				if (data.Contains(entry.Name))
				{
					selectedPosition = data.IndexOf(entry.Name);
				}
				else
				{
					data.Add(entry.Name);
					selectedPosition = data.Count - 1;
				}
			}
			data.Add(CustomLabelString);

			ArrayAdapter<string> spinnerAdapter = new ArrayAdapter<string> (mContext, Resource.Layout.HalfSizeEditTextLayout, data.ToArray());
			spinnerAdapter.SetDropDownViewResource (Resource.Layout.HalfSizeSpinnerDropdownView);

			nameSpinnerView.Adapter = spinnerAdapter;
			nameSpinnerView.SetSelection(selectedPosition);
		}

		/// <summary>
		/// Copies every keystroke into the entry's Value, so no separate save step is needed.
		/// </summary>
		private void HandleTextChanged (object sender, TextChangedEventArgs e)
		{
			mCurrentEntry.Value = e.Text.ToString ();
		}

		private void HandleItemSelected (object sender, AdapterView.ItemSelectedEventArgs e)
		{
			Spinner spinner = (Spinner)sender;
			var selectedString = ((ArrayAdapter<String>)spinner.Adapter).GetItem (e.Position);

			// OK stores the typed text as the name and re-renders, which adds that name to the
			// spinner; Cancel rebuilds the list so the previous name is selected again.
			if (selectedString.Equals (CustomLabelString))
			{
				//alert user to input custom text
				AlertDialog.Builder builder = new AlertDialog.Builder(mContext);
				builder.SetTitle("Change Custom Label");

				View customLabelAlertView = View.Inflate(mContext, Resource.Layout.CustomTextInputAlert, null);
				EditText input = customLabelAlertView.FindViewById<EditText>(Resource.Id.CustomTextInput);
				input.Text = "";

				builder.SetView(customLabelAlertView);
				builder.SetPositiveButton("Ok", (s, ev) =>  { mCurrentEntry.Name = input.Text; RenderEntry(mCurrentEntry); });
				builder.SetNegativeButton("Cancel", (s, ev) =>  { SetSpinnerValues(); });
				builder.Show();
			}
			else
			{
				mCurrentEntry.Name = selectedString;
			}
		}
	}
}
