/*
 * Loads font files from the app's assets and caches them by asset path, behind one shared
 * instance. GetTypeface resolves a TypefaceType to a path through string resources, returns the
 * cached font when there is one, and otherwise loads and stores it.
 */
using System;
using System.Collections.Generic;
using Android.Graphics;
using Android.Content;

namespace Quavotix.Android
{
	public class Typefaces
	{
		private static Typefaces sInstance;
		Dictionary<string, Typeface> mLoadedTypefaces;

		public Typefaces ()
		{
			mLoadedTypefaces = new Dictionary<string, Typeface>();
		}

		/// <summary>
		/// Created on the first call and reused after that, so every caller shares the same cache.
		/// </summary>
		public static Typefaces GetInstance()
		{
			if (sInstance == null)
			{
				sInstance = new Typefaces();
			}

			return sInstance;
		}

		public Typeface GetTypeface(Context context, TypefaceType type)
		{
			Typeface retTypeface = null;

			string typefacePath = GetPathForTypefaceType(context, type);
			if (!String.IsNullOrEmpty(typefacePath))
			{
				// Null fonts are never stored, so the Add below runs only for a path not yet in
				// the dictionary.
				if (!mLoadedTypefaces.TryGetValue(typefacePath, out retTypeface) || retTypeface == null)
				{
					retTypeface = Typeface.CreateFromAsset(context.Assets, GetPathForTypefaceType(context, type));
					if (retTypeface != null)
					{
						mLoadedTypefaces.Add (typefacePath, retTypeface);
					}
				}
			}

			return retTypeface;
		}

		private string GetPathForTypefaceType (Context context, TypefaceType type)
		{
			string typefacePath = null;
			switch (type)
			{
				case TypefaceType.Bold: typefacePath = context.GetString(Resource.String.RobotoBold); break;
				case TypefaceType.BoldCondensed: typefacePath = context.GetString(Resource.String.RobotoBoldCondensed); break;
				case TypefaceType.Condensed: typefacePath = context.GetString(Resource.String.RobotoCondensed); break;
				case TypefaceType.Italic: typefacePath = context.GetString(Resource.String.RobotoItalic); break;
				case TypefaceType.Light: typefacePath = context.GetString(Resource.String.RobotoLight); break;
                case TypefaceType.UltraLight: typefacePath = context.GetString(Resource.String.RobotoUltraLight); break;
				case TypefaceType.Regular: typefacePath = context.GetString(Resource.String.RobotoRegular); break;

				// A type with no mapped resource gives a null path, and GetTypeface then returns
				// null.
				default: break;
			}
			return typefacePath;
		}
	}
}
