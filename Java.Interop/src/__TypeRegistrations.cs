/*
 * Maps Java class names under the org/webrtc package to managed types for the Android interop
 * runtime. RegisterPackages hands TypeManager the package prefix together with a converter. The
 * converter, lookup_org_webrtc_package, builds its table on first use and passes it with the class
 * name to Lookup. Lookup asks TypeManager for the matching managed name and resolves it with
 * Type.GetType.
 */
using System;
using System.Collections.Generic;

using Android.Runtime;

namespace Java.Interop {
	
	class __TypeRegistrations {
		/// <summary>
		/// Holds the mapping table, which stays null until lookup_org_webrtc_package first runs.
		/// Each entry reads "java/name:Managed.Name", where $ marks a Java nested class and / marks
		/// a managed nested one.
		/// </summary>
		static string[] package_org_webrtc_mappings;

		public __TypeRegistrations () {
		}

		public static void RegisterPackages ()
		{
			var mappings = new string[] {
				"org/webrtc"
			};
			// There is one converter per prefix, listed in the same order as mappings.
			var converters = new Converter<string, Type> [] { lookup_org_webrtc_package };
			TypeManager.RegisterPackages (mappings, converters);
		}

		private static Type Lookup (string[] mappings, string javaType)
		{
			string t = TypeManager.LookupTypeMapping (mappings, javaType);
			// A Java name with no table entry yields null from Lookup as well.
			if (t == null)
				return null;
			// Nested types use "/" as in "WebRTC.DataChannel/Buffer"; Type.GetType takes "+" for them.
			return Type.GetType (t.Replace ('/', '+'));
		}

		// org.webrtc.*
		private static Type lookup_org_webrtc_package (string klass)
		{
			// The table is built on the first call and reused by later calls.
			if (package_org_webrtc_mappings == null) {
				package_org_webrtc_mappings = new string[] {
					"org/webrtc/AudioSource:WebRTC.AudioSource",
					"org/webrtc/AudioTrack:WebRTC.AudioTrack",
					"org/webrtc/DataChannel:WebRTC.DataChannel",
					"org/webrtc/DataChannel$Buffer:WebRTC.DataChannel/Buffer",
					"org/webrtc/DataChannel$Init:WebRTC.DataChannel/Init",
					"org/webrtc/DataChannel$State:WebRTC.DataChannel/State",
					"org/webrtc/IceCandidate:WebRTC.IceCandidate",
					"org/webrtc/Logging:WebRTC.Logging",
					"org/webrtc/Logging$Severity:WebRTC.Logging/Severity",
					"org/webrtc/Logging$TraceLevel:WebRTC.Logging/TraceLevel",
					"org/webrtc/MediaConstraints:WebRTC.MediaConstraints",
					"org/webrtc/MediaConstraints$KeyValuePair:WebRTC.MediaConstraints/KeyValuePair",
					"org/webrtc/MediaSource:WebRTC.MediaSource",
					"org/webrtc/MediaSource$State:WebRTC.MediaSource/State",
					"org/webrtc/MediaStream:WebRTC.MediaStream",
					"org/webrtc/MediaStreamTrack:WebRTC.MediaStreamTrack",
					"org/webrtc/MediaStreamTrack$State:WebRTC.MediaStreamTrack/State",
					"org/webrtc/PeerConnection:WebRTC.PeerConnection",
					"org/webrtc/PeerConnection$IceConnectionState:WebRTC.PeerConnection/IceConnectionState",
					"org/webrtc/PeerConnection$IceGatheringState:WebRTC.PeerConnection/IceGatheringState",
					"org/webrtc/PeerConnection$IceServer:WebRTC.PeerConnection/IceServer",
					"org/webrtc/PeerConnection$SignalingState:WebRTC.PeerConnection/SignalingState",
					"org/webrtc/PeerConnectionFactory:WebRTC.PeerConnectionFactory",
					"org/webrtc/SessionDescription:WebRTC.SessionDescription",
					"org/webrtc/SessionDescription$Type:WebRTC.SessionDescription/Type",
					"org/webrtc/StatsReport:WebRTC.StatsReport",
					"org/webrtc/StatsReport$Value:WebRTC.StatsReport/Value",
					"org/webrtc/VideoCapturer:WebRTC.VideoCapturer",
					"org/webrtc/VideoRenderer:WebRTC.VideoRenderer",
					"org/webrtc/VideoRenderer$I420Frame:WebRTC.VideoRenderer/I420Frame",
					"org/webrtc/VideoSource:WebRTC.VideoSource",
					"org/webrtc/VideoTrack:WebRTC.VideoTrack",
				};
			}
			// For example, the table pairs "org/webrtc/DataChannel$Buffer" with
			// "WebRTC.DataChannel/Buffer". Lookup turns that into "WebRTC.DataChannel+Buffer"
			// before calling Type.GetType.
			return Lookup (package_org_webrtc_mappings, klass);
		}
	}
}
