/*
 * Builds messaging endpoints for group conference topics. The subscribe form is a wildcard under
 * one employee's client path and calls InitRegex. The publish form names a single group and
 * records its GroupId. GroupIdFromTopic reads the group number back out of a received topic.
 */
using Voip.Core;
using System;
using Newtonsoft.Json;

namespace IxveZa
{
	public class VoipConferenceEndpoint : InstantMessagingEndpoint
	{
		private const string SubRoot = "/conf/g/";

		private VoipConferenceEndpoint()
		{
		}

		public static VoipConferenceEndpoint CreateForSubscribe(int myId)
		{
			// E.g. '/clem/client/3938579/conf/g/#'
			var endpoint = new VoipConferenceEndpoint
			{
				Topic = string.Format("/clem/client/{0}{1}#", myId, SubRoot)
			};

			endpoint.InitRegex();
			return endpoint;
		}

		public static VoipConferenceEndpoint CreateForPublish(int groupId)
		{
			// E.g. '/clem/conf/g/39326231'
			return new VoipConferenceEndpoint
				   {
					   GroupId = groupId,
					   Topic = string.Format("/clem{0}{1}", SubRoot, groupId)
				   };
		}

		public int GroupId
		{
			get; private set;
		}

		public static int GroupIdFromTopic(string topic)
		{
			var idx = topic.IndexOf(SubRoot);
			if (idx < 0) {
				return -1;
			}

			// For '/clem/conf/g/39326231/x', the text after '/conf/g/' splits to '39326231', which
			// is returned; a part that is not a number makes int.Parse throw.
			return int.Parse(topic.Substring(idx + SubRoot.Length).Split(new char [] {'/'})[0]);
		}
	}
}
