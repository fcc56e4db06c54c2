/*
 * Maps a client record in the Connect server's JSON to properties, where subscribers and
 * subscriptions are nested client records. HasSubscribers is false when Subscribers is either null
 * or empty.
 */
using Newtonsoft.Json;

namespace Connect
{
  public class ConnectClient
  {
    [JsonProperty("id")]
    public string Id { get; set; }

    [JsonProperty("app")]
    public string AppName { get; set; }

    [JsonProperty("name")]
    public string Name { get; set; }

    [JsonProperty("channel_name")]
    public string ChannelName { get; set; }

    [JsonProperty("subscribers")]
    public ConnectClient[] Subscribers { get; set; }

    [JsonProperty("subscriptions")]
    public ConnectClient[] Subscriptions { get; set; }

    public bool HasSubscribers { get { return Subscribers?.Length > 0; } }

    public ConnectClient()
    {

    }
  }
}
