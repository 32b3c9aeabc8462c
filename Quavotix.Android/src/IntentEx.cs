/*
 * Passes arbitrary objects between activities in the same process. Each object is kept in a static
 * dictionary under a random int key, and only that key travels in the Intent as an extra.
 * SetObject registers the object, GetObject looks it up on the receiving side, and ClearObject
 * removes the entry.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Support.V4.View;
using Android.Util;
using Android.Views;
using Android.Widget;
using IxveZa;
using Fragment = Android.Support.V4.App.Fragment;
using Android.Graphics;
using Android.Graphics.Drawables;

namespace Quavotix.Android
{

	public static class IntentEx
	{
		static Random rnd = new Random();
		static Dictionary<object, object> exchange = new Dictionary<object, object>();
		static String KEY_FOR_OBJECT_IN_INTENT = "이스터에그";

        public static void SetObject<T> (this Intent i, T obj)
        {
            int key;
            do {
				// Draws keys until it finds one not already in use, so two stored objects never
				// share a key.
				key = rnd.Next();
            } while (exchange.ContainsKey(key));

            i.PutExtra(KEY_FOR_OBJECT_IN_INTENT, key);
			exchange[key] = obj;
        }
			        
        public static T GetObject<T> (this Intent i)
        {
            // rnd.Next never returns a negative value, so -1 can only mean the extra is absent. A
            // key with no entry leaves val null, and that null is cast to T.
            int xKey = i.GetIntExtra(KEY_FOR_OBJECT_IN_INTENT, -1);
            Object val;
            exchange.TryGetValue(xKey, out val);
            return (T)val;
        }

        public static void ClearObject (this Intent i)
        {
			int xKey = i.GetIntExtra(KEY_FOR_OBJECT_IN_INTENT, -1);
			if (xKey != -1 && exchange.ContainsKey(xKey)) {
				exchange.Remove(xKey);
			}
		}	
	}
}
