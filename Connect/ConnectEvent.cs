/*
 * Holds one progress event of a source as it is sent to and read back from the Connect server,
 * with JSON names fixed by attributes. Properties marked JsonIgnore are local bookkeeping for
 * creation and retries and are never serialized.
 */
using Newtonsoft.Json;
using Utilities.Json;

namespace Connect
{
  public class ConnectEvent
  {
    [JsonProperty("sourceId")]
    public string SourceId { get; set; }
    
    [JsonProperty("id")]
    public string Id { get; set; }

    [JsonProperty("title")]
    public string Title { get; set; }

    [JsonProperty("message")]
    public string Message { get; set; }

    [JsonProperty("level")]
    public int Level { get; set; }

    [JsonProperty("transfer_state")]
    public EventState State { get; set; }

    [JsonProperty("transfer_progress")]
    public double Progress { get; set; }

    [JsonProperty("push"), JsonConverter(typeof(BooleanToIntStringConverter))]
    public bool SendAsPushNotification { get; set; }

    [JsonProperty("sequence")]
    public int Sequence { get; set; }

    /// <summary>
    /// True only while the event has no server id and no POST for it is running, so a failed POST,
    /// which leaves the id empty, makes it pending again.
    /// </summary>
    [JsonIgnore]
    public bool Pending { get { return !PendingOnServer && string.IsNullOrEmpty(Id); } }

    [JsonIgnore]
    public bool PendingOnServer { get; set; }

    [JsonIgnore]
    public int RetryCounter { get; set; }

    [JsonIgnore]
    public bool UpdatedDuringCreation { get; set; }

    public ConnectEvent(string sourceId, string title)
    {
      SourceId = sourceId;
      Title = title;
      Sequence = 0;
      Level = 0;
      Progress = 0;
      State = EventState.NEW;
      SendAsPushNotification = false;
    }
  }
}
