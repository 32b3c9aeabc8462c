/*
 * Immutable description of the network connection type with an optional carrier name, rendered
 * either as display text or as a string dictionary.
 */
using System;

namespace IxveZa
{
	public class NetworkInfo
	{
		public enum Type
		{
			None,
			WiFi,
			Cell
		};

		public NetworkInfo(Type networkType, string carrierName = null)
		{
			NetworkType = networkType;
			CarrierName = carrierName;
		}

		public Type NetworkType { get; private set; }
		public string CarrierName { get; private set; }

		public override string ToString ()
		{
			var infoBuilder = new System.Text.StringBuilder ();
			infoBuilder.Append (NetworkType);
			// The && binds tighter than ||, so Cell always gets a carrier suffix (null gives "Cell
			// (Unknown)"), while WiFi gets one only when a name is set (null gives "WiFi").
			if (NetworkType == Type.Cell ||
				NetworkType == Type.WiFi && !string.IsNullOrEmpty(CarrierName))
			{
				infoBuilder.AppendFormat (" ({0})", CarrierName ?? "Unknown");
			}
			return infoBuilder.ToString ();
		}

		public System.Collections.Generic.Dictionary<string, string> ToDict()
		{
			// The flags are bool.ToString values, "True" or "False", and the carrier entry may be
			// null.
			return new System.Collections.Generic.Dictionary<string, string> {
				{"carrier", CarrierName},
				{"wifi", (NetworkType == Type.WiFi).ToString()},
				{"cellular", (NetworkType == Type.Cell).ToString()}
			};
		}
	}
}
