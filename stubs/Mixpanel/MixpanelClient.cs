// Stands in for MixpanelClient of the Mixpanel client package (mixpanel-csharp, namespace Mixpanel), which no
// registry here serves. It sends nothing over the network: each event it is given is raised as Tracked, so a
// caller can see what would have gone to Mixpanel.
using System;
using System.Threading.Tasks;

namespace Mixpanel
{
    /// <summary>
    /// A Mixpanel project client for one token.
    /// </summary>
    public class MixpanelClient
    {
        public MixpanelClient(string token)
        {
            Token = token;
        }

        /// <summary>
        /// Raised on the calling thread with the client, the event name and the properties, in place of sending them.
        /// </summary>
        public static event Action<MixpanelClient, string, object> Tracked;

        public string Token { get; private set; }

        /// <summary>
        /// Tracks an event with its properties. Always succeeds.
        /// </summary>
        public Task<bool> TrackAsync(string @event, object properties)
        {
            Tracked?.Invoke(this, @event, properties);
            return Task.FromResult(true);
        }
    }
}
