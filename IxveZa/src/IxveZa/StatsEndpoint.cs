/*
 * Builds the stats topic for one event, for example "/clem/stats/x".
 */
namespace IxveZa
{
    public class StatsEndpoint : InstantMessagingEndpoint
    {
        public StatsEndpoint (string eventName)
        {
            Topic = string.Format ("/clem/stats/{0}", eventName);
        }
    }
}
