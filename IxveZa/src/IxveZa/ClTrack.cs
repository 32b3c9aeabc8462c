/*
 * Sends analytics events through the Segment client. The constructor initializes the client with
 * the production key and uses the device id as the user id until Identify replaces it and fills
 * the shared traits. Each public call is skipped when mTrackingOn is false. Screen and track calls
 * carry an Options context built from the current network, OS, device, app information and traits.
 * AddDefaultProperties produces a flat dictionary of caller properties plus underscore-prefixed
 * defaults.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Segment;
using Segment.Model;

namespace IxveZa
{
    public class ClTrack : ClServiceBase<ClTrackState>, ITrackingService
    {
        #region Keys and debugging
        const string SEGMENT_API_KEY_PROD = "YOUR_SEGMENT_PROD_WRITE_KEY";
        const string SEGMENT_API_KEY_STAGING = "YOUR_SEGMENT_STAGING_WRITE_KEY";
        const string SEGMENT_API_KEY_DEV = "YOUR_SEGMENT_DEV_WRITE_KEY";
        const string FLURRY_API_KEY = "YOUR_FLURRY_API_KEY";
        #endregion

        public ClTrack()
        {
            var segmentKey = SEGMENT_API_KEY_PROD;

            // Events sent before Identify are attributed to the device id.
            mUserId = Platform.DeviceId;
            mDeviceId = Platform.DeviceId;
            mTraits = new Traits();

            if (mTrackingOn)
            {
                Analytics.Initialize(segmentKey);
            }
        }

        /// <summary>
        /// The traits stay in mTraits, so they go into the context of every later event as well as
        /// this identify call.
        /// </summary>
        public void Identify(IClUser user, ClEmployee selfEmployee)
        {
            mUserId = user.Id.ToString();
            mTraits["id"] =  mUserId;
            mTraits["email"] = user.UserName;
            mTraits["employeeId"] = selfEmployee.Id.ToString();

            if (mTrackingOn)
            {
                Analytics.Client.Identify(mUserId, mTraits);
            }
        }

        public void View(string screenName)
        {
            if (mTrackingOn)
            {
                Analytics.Client.Screen(mUserId, screenName, GetOptions());
            }
        }

        public void Event(string name)
        {
            if (mTrackingOn)
            {
                Analytics.Client.Track(mUserId, name, GetOptions());
            }
        }

        public void Event(string name, Properties properties = null)
        {
            if (mTrackingOn)
            {
                Analytics.Client.Track(mUserId, name, properties, GetOptions());
            }
        }

        /// <summary>
        /// Sends the message as a single "error" property, without the Options context.
        /// </summary>
        public void Error(string name, string message)
        {
            if (mTrackingOn)
            {
                Analytics.Client.Track(mUserId, name, GetProperties(new Dictionary<string, string>()
                    {
                        { "error", message }
                    }));
            }
        }

        Properties GetProperties(Dictionary<string, string> dict = null)
        {
            var p = new Properties();
            foreach (var entry in dict)
            {
                p.Add(entry.Key, entry.Value);
            }

            return p;
        }

        /// <summary>
        /// Network information is read fresh on every call, so each event reports the connection at
        /// the moment it is sent.
        /// </summary>
        Options GetOptions()
        {
            var options = new Options();

            options.Context.Add("network", PlatformStuff.Network.GetCurrentInfo().ToDict());
            options.Context.Add("os", Platform.OsDict);
            options.Context.Add("device", Platform.DeviceDict);
            options.Context.Add("app", Platform.AppDict);
            options.Context.Add("traits", mTraits);

            return options;
        }

        Traits GetTraits()
        {
            var t = new Traits();
            foreach(var entry in mTraits)
            {
                t.Add(entry.Key, entry.Value);
            }

            return t;
        }

        /// <summary>
        /// Caller keys are copied first, so a caller key with a default's name is overwritten by
        /// that default.
        /// </summary>
        public Dictionary<string, object> AddDefaultProperties(Properties p)
        {
            var all = new Dictionary<string,object>();
            foreach(var entry in p)
            {
                all[entry.Key] = entry.Value;
            }
            all["_userId"] = mUserId;
            // "employeeId" is only set by Identify; before it has run the value is null.
            object employeeId;
            mTraits.TryGetValue("employeeId", out employeeId);
            all["_employeeId"] = (string)employeeId;
            all["_os"] = Platform.Os;
            all["_device"] = Platform.DeviceModel;
            all["_version"] = Platform.AppVersion;
            all["_network"] = PlatformStuff.Network.GetCurrentInfo().ToString();
            all["_deviceId"] = mDeviceId;
            return all;
        }

        string mDeviceId;
        string mUserId;
        Traits mTraits;

        /// <summary>
        /// Starts true and is not changed anywhere in this class.
        /// </summary>
        bool mTrackingOn = true;
    }
}
