/*
 * Keeps one lazily built HTTP session with a Connect server, identified by cookies saved in the
 * "Connect" settings group, and reports local transfer sources and their progress events to it.
 * The static Instance builds the provider, and its Client property fetches or registers this
 * client with blocking calls on first use. Public methods keep m_Sources, a map from a local Guid
 * to a ConnectSource, and route each change to private POST, PUT or DELETE helpers on the sources,
 * events, clients and subscriptions endpoints. Helpers log and swallow failures, returning an
 * empty id, false or their input. Callers treat an empty id as still pending and retry a bounded
 * number of times, usually without awaiting the retry.
 */
using BrateNix;
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Utilities.Collection;

namespace Connect
{
  public class ConnectClientProvider : IConnectClient
  {
    private static readonly ILog m_Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    /// <summary>
    /// Built again on every access from the current API_HOME, so the URLs below follow it; with
    /// API_HOME X, CLIENT_INFO_URL is X + "/connect/clients/me".
    /// </summary>
    private static string BASE_URL => SettingProvider.Instance.API_HOME + "/connect/";
    private static string CLIENT_URL => BASE_URL + "clients";
    private static string CLIENT_INFO_URL => CLIENT_URL + "/me";
    private static string SUBSCRIPTIONS_URL => BASE_URL + "subscriptions";
    private static string SOURCES_URL => BASE_URL + "sources";
    private static string EVENTS_URL => BASE_URL + "events";

    /// <summary>
    /// Defaults that stay in use when the UpdateSettings value is missing or malformed; Instance
    /// overwrites them when it first builds the provider.
    /// </summary>
    private static int m_ProgressInterval = 1;
    private static int m_MinUpdateInterval = 1;
    private static int m_MaxUpdateInterval = 60;

    /// <summary>
    /// Name sent when CreateClient has to register a new client, so it must be set before the first
    /// Client access to have any effect.
    /// </summary>
    public static string NewClientName;

    /// <summary>
    /// Read once when the type is initialized, so the false that Quit writes only affects the next
    /// process.
    /// </summary>
    public static bool Enabled = SettingProvider.Instance.GetSetting("Connect").GetValue<bool>("Enabled");
    /// <summary>
    /// Set while Instance constructs the provider, so a nested Instance access during that time
    /// gets null instead of building a second provider.
    /// </summary>
    private static bool m_ConnectClientPending = false;
    private static ConnectClientProvider m_ConnectClient = null;

    private ConnectClient m_Client;
    private HttpClient m_HttpClient;
    private HttpClientHandler m_HttpClientHandler;

    /// <summary>
    /// Null properties are left out of request bodies, so a new client or a new source is posted
    /// without an id field.
    /// </summary>
    private JsonSerializerSettings m_JsonSerializerSettings = new JsonSerializerSettings()
    {
      NullValueHandling = NullValueHandling.Ignore
    };

    private object m_Lock = new object();

    /// <summary>
    /// A null result from CreateClient is not cached, so every later access tries the registration
    /// again.
    /// </summary>
    public ConnectClient Client
    {
      get
      {
        if (m_Client == null)
        {
          m_Client = CreateClient();
        }
        return m_Client;
      }
    }

    private Dictionary<Guid, ConnectSource> m_Sources;
    private int m_SourceCounter;
    /// <summary>
    /// Persisted to settings only when the value changes, so it survives restarts and gives each
    /// new source a distinct SortIndex.
    /// </summary>
    public int SourceCounter
    {
      get { return m_SourceCounter; }
      set
      {
        if (m_SourceCounter != value)
        {
          m_SourceCounter = value;
          SettingProvider.Instance.GetSetting("Connect").SetValue(value, "SourceCounter");
        }
      }
    }

    /// <summary>
    /// Get the singleton instance of the Connect client, or null if the Connect client is disabled or could not be created
    /// </summary>
    public static IConnectClient Instance
    {
      get
      {
        if (!Enabled || m_ConnectClientPending) return null;
        if (m_ConnectClient == null)
        {
          m_ConnectClientPending = true;
          // Create connect client
          m_ConnectClient = new ConnectClientProvider();
          try
          {
            // UpdateSettings is a comma-separated triple: "2,5,30" gives progress 2, minimum 5 and
            // maximum 30. A missing value or a bad number falls into the empty catch; fields
            // parsed before the failure keep their new value and the rest keep their defaults.
            var updateSettings = SettingProvider.Instance.GetSetting("Connect").GetValue<string>("UpdateSettings").Split(',');
            m_ProgressInterval = int.Parse(updateSettings[0]);
            m_MinUpdateInterval = int.Parse(updateSettings[1]);
            m_MaxUpdateInterval = int.Parse(updateSettings[2]);
          }
          // This shouldn't happen, but to make sure that we have a pending flag...
          catch { }
          // The flag is cleared before Client is read below, so the blocking CreateClient call
          // runs without it.
          m_ConnectClientPending = false;
        }
        // A failed registration keeps m_ConnectClient but returns null, and the next access reads
        // Client again, which retries CreateClient.
        if (m_ConnectClient.Client == null) return null;
        return m_ConnectClient;
      }
    }

    private ConnectClientProvider()
    {
      m_Sources = new Dictionary<Guid, ConnectSource>();
      m_SourceCounter = SettingProvider.Instance.GetSetting("Connect").GetValue<int>("SourceCounter");
      // Adds TLS 1.1 and 1.2 to the process-wide protocol set without removing any protocol
      // already enabled.
      ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls11
                                           | SecurityProtocolType.Tls12;
      // Requests start with the cookies saved by the last session; an empty container is used when
      // none are stored or they cannot be read.
      var cookieContainer = ReadCookiesFromRegistry();
      m_HttpClientHandler = new HttpClientHandler()
      {
        AllowAutoRedirect = true,
        UseCookies = true,
        CookieContainer = cookieContainer
      };
      m_HttpClient = new HttpClient(m_HttpClientHandler);
      SetStandardHeaders(m_HttpClient);
    }

    /// <summary>
    /// Adds a new source if it is not already registered. Use the connectSource to set the metadata.
    /// </summary>
    /// <param name="source">The source without id. The source must include metadata, if it has transfer metadata the transfer state will also be updated.</param>
    /// <returns>the sources connect id</returns>
    private async Task<string> AddSource(ConnectSource source)
    {
      // Stays empty on any failure, and the public AddSource then checks the source's Pending
      // state to decide on a retry.
      string sourceId = string.Empty;
      try
      {
        var content = JsonConvert.SerializeObject(source, m_JsonSerializerSettings);
        var stringContent = new StringContent(content, Encoding.UTF8, "application/json");
        m_Logger.Debug("Adding Source: " + content);
        var response = await m_HttpClient.PostAsync(SOURCES_URL, stringContent);
        if (response.IsSuccessStatusCode)
        {
          var connectSource = JsonConvert.DeserializeObject<ConnectSource>(await response.Content.ReadAsStringAsync());
          sourceId = connectSource.Id;
        }
        else
        {
          m_Logger.Debug("Source was not added: " + response.ReasonPhrase);
        }
      }
      catch (HttpRequestException httpEx)
      {
        m_Logger.Error("HttpRequest Exception occured in AddSource: " + httpEx.Message);
      }
      catch (Exception ex)
      {
        m_Logger.Error("Exception occured in AddSource: " + ex.Message);
      }
      return sourceId;
    }

    /// <summary>
    /// Update metadata for source on the Connect server
    /// </summary>
    /// <param name="connectSource">The source update, must include id</param>
    private async Task<bool> UpdateSource(ConnectSource connectSource)
    {
      try
      {
        var content = JsonConvert.SerializeObject(connectSource, m_JsonSerializerSettings);
        var stringContent = new StringContent(content, Encoding.UTF8, "application/json");
        m_Logger.Debug("Updating Source: " + content);
        // PUTs the whole source to its own URL; only the status code decides the result, and the
        // body is not read.
        var response = await m_HttpClient.PutAsync(SOURCES_URL + "/" + connectSource.Id, stringContent);
        return response.IsSuccessStatusCode;
      }
      catch (HttpRequestException httpEx)
      {
        m_Logger.Error("HttpRequest Exception occured in UpdateSource: " + httpEx.Message);
        return false;
      }
      catch (Exception ex)
      {
        m_Logger.Error("Exception occured in UpdateSource: " + ex.Message);
        return false;
      }
    }

    private async Task<bool> RemoveSource(string sourceId)
    {
      try
      {
        m_Logger.Debug("Removing Source: " + sourceId);
        var response = await m_HttpClient.DeleteAsync(SOURCES_URL + "/" + sourceId);
        return response.IsSuccessStatusCode;
      }
      catch (HttpRequestException httpEx)
      {
        m_Logger.Error("HttpRequest Exception occured in RemoveSource: " + httpEx.Message);
        return false;
      }
      catch (Exception ex)
      {
        m_Logger.Error("Exception occured in RemoveSource: " + ex.Message);
        return false;
      }
    }

    //! Raw request to server, timeout 2 seconds
    public static async Task<bool> DeactivateAllSources()
    {
      try
      {
        // Sent to the collection URL rather than to one source's URL.
        var content = new StringContent(@"{ ""state"": 0 }", Encoding.UTF8, "application/json");
        m_Logger.Debug("Deactivating Sources");
        // A throwaway provider gives this static method the saved cookies and standard headers,
        // and the object initializer sets its two-second timeout before the PUT. Its Client is
        // never read, so no registration happens; a timeout ends in the general catch and returns
        // false.
        return (await new ConnectClientProvider() { m_HttpClient = { Timeout = new TimeSpan(0, 0, 2) } }.m_HttpClient.PutAsync(SOURCES_URL, content)).IsSuccessStatusCode;
      }
      catch (HttpRequestException httpEx)
      {
        m_Logger.Error("HttpRequest Exception occured in DeactivateAllSources: " + httpEx.Message);
        return false;
      }
      catch (Exception ex)
      {
        m_Logger.Error("Exception occured in DeactivateAllSources: " + ex.Message);
        return false;
      }
    }

    private async Task<string> AddEvent(ConnectEvent connectEvent)
    {
      // Returned empty on failure, which makes ConnectEvent.Pending true again so that
      // AddEventToSource can retry.
      string eventId = string.Empty;
      try
      {
        var content = JsonConvert.SerializeObject(connectEvent, m_JsonSerializerSettings);
        var stringContent = new StringContent(content, Encoding.UTF8, "application/json");
        m_Logger.Debug("Adding Event: " + content);
        var response = await m_HttpClient.PostAsync(EVENTS_URL, stringContent);
        if (response.IsSuccessStatusCode)
        {
          var responseContent = await response.Content.ReadAsStringAsync();
          var responseEvent = JsonConvert.DeserializeObject<ConnectEvent>(responseContent);
          eventId = responseEvent.Id;
        }
        else
        {
          m_Logger.Debug("Event was not added to " + connectEvent.SourceId + ": " + response.ReasonPhrase);
        }
      }
      catch (HttpRequestException httpEx)
      {
        m_Logger.Error("HttpRequest Exception occured in AddEvent: " + httpEx.Message);
      }
      catch (Exception ex)
      {
        m_Logger.Error("Exception occured in AddEvent: " + ex.Message);
      }

      return eventId;
    }

    private async Task<ConnectEvent> UpdateEvent(ConnectEvent connectEvent)
    {
      try
      {
        // Raised before serializing, so every send, retries included, carries a higher number than
        // the one before; the passed object keeps the raise even if the request fails.
        connectEvent.Sequence += 1;
        var content = JsonConvert.SerializeObject(connectEvent, m_JsonSerializerSettings);
        var stringContent = new StringContent(content, Encoding.UTF8, "application/json");
        m_Logger.Debug("Updating Event: " + content);
        var response = await m_HttpClient.PutAsync(EVENTS_URL + "/" + connectEvent.Id, stringContent);
        if (response.IsSuccessStatusCode)
        {
          var responseContent = await response.Content.ReadAsStringAsync();
          // On success the local reference is replaced by the server's copy, whose JsonIgnore
          // fields are defaults; the caller's object is left as it was.
          connectEvent = JsonConvert.DeserializeObject<ConnectEvent>(responseContent);
        }
        else
        {
          m_Logger.Debug("Event " + connectEvent.Id + " was not updated: " + response.ReasonPhrase);
        }
      }
      catch (Exception httpEx) when (httpEx is HttpRequestException || httpEx is TaskCanceledException)
      {
        // HttpClient timeouts surface as TaskCanceledException, hence the filter. Only terminal
        // states are retried, so that the final state reaches the server. With RetryCounter
        // starting at 0 the check allows three retries, four sends in all, and each retry runs
        // unawaited while this call returns at once.
        m_Logger.Error("HttpRequest Exception occured in UpdateEvent: " + httpEx.Message);
        // Retry in case of timeout
        if (connectEvent.State.In(EventState.COMPLETED, EventState.WARNINGS, EventState.FAILED, EventState.CANCELED) && connectEvent.RetryCounter < 3)
        {
          connectEvent.RetryCounter++;
          UpdateEvent(connectEvent);
        }
      }
      catch (Exception ex)
      {
        m_Logger.Error("Exception occured in UpdateEvent: " + ex.Message);
      }
      return connectEvent;
    }

    /// <summary>
    /// Gets the ConnectClient
    /// </summary>
    private ConnectClient CreateClient()
    {
      // Uses blocking .Result calls because the synchronous Client getter calls it. A success
      // status yields the server's record, Forbidden registers a new client, and any other status
      // or an exception returns null.
      ConnectClient connectClient = null;
      try
      {
        var response = m_HttpClient.GetAsync(CLIENT_INFO_URL).Result;
        // Set-Cookie values are copied into the container explicitly, on top of the handler's own
        // cookie handling, before the container is saved below.
        StoreCookies(response);
        if (response.IsSuccessStatusCode)
        {
          // get client info for this client
          var responseContent = response.Content.ReadAsStringAsync().Result;
          connectClient = JsonConvert.DeserializeObject<ConnectClient>(responseContent);
        }
        else if (response.StatusCode == HttpStatusCode.Forbidden)
        {
          // create client if we get Forbidden from server
          connectClient = new ConnectClient()
          {
            AppName = "Hedge",
            Name = NewClientName ?? null
          };
          // If this POST fails, the locally built object without an Id is what gets returned, so
          // Client is not null in that case.
          var content = JsonConvert.SerializeObject(connectClient, m_JsonSerializerSettings);
          var stringContent = new StringContent(content, Encoding.UTF8, "application/json");
          m_Logger.Debug("Creating Client: " + content);
          response = m_HttpClient.PostAsync(CLIENT_URL, stringContent).Result;
          StoreCookies(response);
          if (response.IsSuccessStatusCode)
          {
            var responseContent = response.Content.ReadAsStringAsync().Result;
            connectClient = JsonConvert.DeserializeObject<ConnectClient>(responseContent);
            // The server-assigned name and id are kept in settings, and Quit removes them again
            // when ResetCode is set.
            SettingProvider.Instance.GetSetting("Connect").SetValue(connectClient.Name, "ClientName");
            SettingProvider.Instance.GetSetting("Connect").SetValue(connectClient.Id, "ClientId");
          }
          else
          {
            m_Logger.Debug("Client could not be created: " + response.ReasonPhrase);
          }
        }
        // Saved after either status path, but skipped when an exception is thrown.
        WriteCookiesToRegistry(m_HttpClientHandler.CookieContainer);
      }
      catch (HttpRequestException httpEx)
      {
        m_Logger.Error("HttpRequest Exception occured in CreateClient: " + httpEx.Message);
      }
      catch (Exception ex)
      {
        m_Logger.Error("Exception occured in CreateClient: " + ex.Message);
      }
      return connectClient;
    }

    private async Task<List<ConnectClient>> GetSubscibers()
    {
      // Reads the same clients/me record as CreateClient and keeps only its subscribers; a null
      // Subscribers array makes ToList throw, and the general catch leaves the list empty.
      List<ConnectClient> clients = new List<ConnectClient>();
      try
      {
        //send
        m_Logger.Debug("Getting subscribers");
        var response = await m_HttpClient.GetAsync(CLIENT_INFO_URL);
        if (response.IsSuccessStatusCode)
        {
          var content = await response.Content.ReadAsStringAsync();
          var connectClient = JsonConvert.DeserializeObject<ConnectClient>(content);
          clients = connectClient.Subscribers.ToList();
        }
        else
        {
          m_Logger.Debug("Could not get subscribers: " + response.ReasonPhrase);
        }
      }
      catch (HttpRequestException httpEx)
      {
        m_Logger.Error("HttpRequest Exception occured in GetSubscibers: " + httpEx.Message);
      }
      catch (Exception ex)
      {
        m_Logger.Error("Exception occured in GetSubscibers: " + ex.Message);
      }
      // The cached client's Subscribers are overwritten in every case, so any failure clears them
      // to an empty array.
      m_Client.Subscribers = clients.ToArray();

      return clients;
    }

    public async Task<bool> UnsubscribeClient(string clientId)
    {
      try
      {
        m_Logger.Debug("Unsubscribing Client");
        // DELETE on subscriptions/{clientId}, where only the status code decides the result.
        var response = await m_HttpClient.DeleteAsync(SUBSCRIPTIONS_URL + "/" + clientId);
        return response.IsSuccessStatusCode;
      }
      catch (HttpRequestException httpEx)
      {
        m_Logger.Error("HttpRequest Exception occured in UnsubscribeClient: " + httpEx.Message);
        return false;
      }
      catch (Exception ex)
      {
        m_Logger.Error("Exception occured in UnsubscribeClient: " + ex.Message);
        return false;
      }
    }

    private void ConnectSource_MaximumUpdateIntervalElapsed(object sender, EventArgs e)
    {
      // Raised by a ConnectSource whose handler AddSource attaches once, and it PUTs that source's
      // current event without awaiting.
      var connectEvent = (sender as ConnectSource).ConnectEvent;
      UpdateEvent(connectEvent);
    }

    private async Task AddEventToSource(ConnectEvent connectEvent)
    {
      // While the POST is in flight, UpdateTransfer sets UpdatedDuringCreation instead of sending
      // a second POST or a PUT that has no id.
      connectEvent.PendingOnServer = true;
      connectEvent.Id = await AddEvent(connectEvent);
      connectEvent.PendingOnServer = false;

      // in case the addition of the event timed out we try again only two times
      if (connectEvent.Pending)
      {
        // Still Pending after the POST means that AddEvent returned an empty id. The counter goes
        // 1, 2, 3 over failures and only 1 and 2 retry, so the event is posted at most three
        // times, with each retry unawaited.
        connectEvent.RetryCounter++;
        if (connectEvent.RetryCounter < 3)
        {
          AddEventToSource(connectEvent);
        }
      }
      else
      {
        // A created event starts with a fresh counter, which the timeout retries in UpdateEvent
        // then use.
        connectEvent.RetryCounter = 0;
        // update event if it was updated while event creation!
        if (connectEvent.UpdatedDuringCreation || connectEvent.SendAsPushNotification)
        {
          connectEvent.UpdatedDuringCreation = false;
          // A push-notification event always gets this follow-up PUT after creation, even when
          // nothing changed while it was being created.
          UpdateEvent(connectEvent);
        }
      }
    }
    /// <summary>
    /// Saves the cookies to the container
    /// </summary>
    private void StoreCookies(HttpResponseMessage response)
    {
      try
      {
        IEnumerable<string> cookieValues;
        // When there is no Set-Cookie header the container is left unchanged; otherwise each
        // header is applied against the request's URI.
        if (response.Headers.TryGetValues("Set-Cookie", out cookieValues))
        {
          foreach (var cookieValue in cookieValues)
          {
            m_HttpClientHandler.CookieContainer.SetCookies(response.RequestMessage.RequestUri, cookieValue);
          }
        }
      }
      catch (Exception ex)
      {
        m_Logger.Error("Exception occured in StoreCookies: " + ex.Message);
      }
    }

    private void SetStandardHeaders(HttpClient httpClient)
    {
      // Added once to the default headers, so every request made through this HttpClient carries
      // these values.
      httpClient.DefaultRequestHeaders.Add("Accept", "application/json");
      httpClient.DefaultRequestHeaders.Add("ContentType", "application/json;charset=UTF-8");
      httpClient.DefaultRequestHeaders.Add("AcceptEncoding", "gzip");
    }

    private void WriteCookiesToRegistry(CookieContainer cookieContainer)
    {
      try
      {
        // Only the cookies that match BASE_URL are saved, stored as UTF-8 JSON bytes under
        // "Cookies".
        var cookies = cookieContainer.GetCookies(new Uri(BASE_URL)).Cast<Cookie>().ToList();
        var buffer = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(cookies));
        SettingProvider.Instance.GetSetting("Connect").SetValue(buffer, "Cookies");
      }
      catch (Exception ex)
      {
        m_Logger.Error("Exception occured in WriteCookiesToRegistry: " + ex.Message);
      }
    }

    private CookieContainer ReadCookiesFromRegistry()
    {
      try
      {
        var buffer = SettingProvider.Instance.GetSetting("Connect").GetValue<byte[]>("Cookies");
        var cookies = JsonConvert.DeserializeObject<List<Cookie>>(Encoding.UTF8.GetString(buffer));
        var cookieContainer = new CookieContainer();
        foreach (var cookie in cookies)
        {
          // Rebuilt from its parts: the stored "Port":"" reads back as an explicit empty port
          // list, which keeps the cookie from being sent.
          cookieContainer.Add(new Cookie(cookie.Name, cookie.Value, cookie.Path, cookie.Domain) { Expires = cookie.Expires, Secure = cookie.Secure, HttpOnly = cookie.HttpOnly });
        }
        return cookieContainer;
      }
      catch
      {
        // Any failure while reading or decoding the stored value lands here, and the session then
        // starts with no cookies.
        return new CookieContainer();
      }
    }

    #region "IConnectClient Functions"
    public string ClientName
    {
      get
      {
        // Reading this can trigger CreateClient through Client, and it throws
        // NullReferenceException when the client still cannot be obtained.
        return Client.Name;
      }
    }

    public string ClientId
    {
      get
      {
        return Client.Id;
      }
    }

    public async Task AddSource(Guid sourceId, string name, SourceType type)
    {
      // An existing entry for the Guid is reused, so repeat calls POST the same ConnectSource
      // again and the event handler is attached only once.
      if (!m_Sources.TryGetValue(sourceId, out ConnectSource connectSource))
      {
        // SourceCounter++ uses the old value and persists the new one: with a counter of 4, the
        // source gets SortIndex 4 and 5 is saved.
        connectSource = new ConnectSource(m_ProgressInterval, m_MinUpdateInterval, m_MaxUpdateInterval)
        {
          Name = name,
          SourceType = type,
          SortIndex = SourceCounter++
        };
        // Put in m_Sources before the POST, so later calls for this Guid find the entry even if
        // the POST fails.
        m_Sources.Add(sourceId, connectSource);
        connectSource.MaximumUpdateIntervalElapsed += ConnectSource_MaximumUpdateIntervalElapsed;
      }
      connectSource.Id = await AddSource(connectSource);
      if (connectSource.Pending)
      {
        // While the source is still Pending, the counter goes 1, 2, 3 and a retry happens only for
        // 1 and 2, which allows at most three POSTs, each retry unawaited.
        connectSource.RetryCounter++;
        if (connectSource.RetryCounter < 3)
        {
          AddSource(sourceId, name, type);
        }
      }
      else if (connectSource.ConnectEvent != null && connectSource.ConnectEvent.Pending)
      {
        // An event queued before the source had an id is refreshed, given the new source id and
        // then posted.
        connectSource.UpdateEvent();
        connectSource.ConnectEvent.SourceId = connectSource.Id;
        AddEventToSource(connectSource.ConnectEvent);
      }
    }

    public async Task DeactivateSource(Guid sourceId)
    {
      if (m_Sources.TryGetValue(sourceId, out ConnectSource connectSource)
        && connectSource.State == SourceState.ACTIVE)
      {
        // The state changes locally before the PUT; after a failed PUT the source stays mapped but
        // is no longer ACTIVE, so later calls skip it.
        connectSource.State = SourceState.INACTIVE;
        if (await UpdateSource(connectSource))
        {
          m_Sources.Remove(sourceId);
        }
      }
    }

    public async Task UpdateTransfer(Guid sourceId, string sourceName, SourceType sourceType, Guid transferId, bool checkpoint, long bytesPreProcessed, long bytesProcessed, long bytesToProcess, TransferStatus status, bool canceledByUser = false)
    {
      if (m_Sources.TryGetValue(sourceId, out ConnectSource connectSource))
      {
        connectSource.UpdateTransfer(transferId, checkpoint, bytesPreProcessed, bytesProcessed, bytesToProcess, status, canceledByUser);
        // Nothing is sent while the source itself is Pending; AddSource posts any queued event
        // once the source gets an id.
        if (connectSource.UpdateEvent() && !connectSource.Pending)
        {
          // The event is POSTed if it has no id and no POST is running, PUT if it already exists,
          // and otherwise only flagged so that AddEventToSource sends a PUT afterwards.
          if (connectSource.ConnectEvent.Pending)
          {
            connectSource.ConnectEvent.SourceId = connectSource.Id;
            AddEventToSource(connectSource.ConnectEvent);
          }
          else if (!connectSource.ConnectEvent.PendingOnServer)
          {
            UpdateEvent(connectSource.ConnectEvent);
          }
          else
          {
            connectSource.ConnectEvent.UpdatedDuringCreation = true;
          }
        }
      }
      else
      {
        // AddSource puts the Guid in m_Sources before its POST, so the repeated call below takes
        // the first branch and does not recurse again; that call is not awaited.
        await AddSource(sourceId, sourceName, sourceType);
        UpdateTransfer(sourceId, sourceName, sourceType, transferId, checkpoint, bytesPreProcessed, bytesProcessed, bytesToProcess, status, canceledByUser);
      }
    }

    public async Task ResetClient()
    {
      m_Logger.Debug("Resetting Client");
      // Deactivates sources through the static two-second request, then drops the saved cookies
      // and counter. Clearing both references makes the next Instance access build and register a
      // new provider.
      await DeactivateAllSources();
      SettingProvider.Instance.GetSetting("Connect").DeleteValue("Cookies");
      SettingProvider.Instance.GetSetting("Connect").DeleteValue("SourceCounter");
      m_Client = null;
      m_ConnectClient = null;
    }

    public async Task<List<ConnectClient>> GetConnectedClients()
    {
      return await GetSubscibers();
    }

    public async Task<bool> DisconnectClient(ConnectClient client)
    {
      return await UnsubscribeClient(client.Id);
    }

    public void Quit()
    {
      // Runs only when the ResetCode setting is true: identity and cookies are removed and Connect
      // is disabled, which takes effect at the next start because Enabled is read at type
      // initialization.
      if (SettingProvider.Instance.GetSetting("Connect").GetValue<bool>("ResetCode"))
      {
        m_Logger.Debug("Resetting Code");
        SettingProvider.Instance.GetSetting("Connect").DeleteValue("Cookies");
        SettingProvider.Instance.GetSetting("Connect").DeleteValue("ClientId");
        SettingProvider.Instance.GetSetting("Connect").DeleteValue("ClientName");
        SettingProvider.Instance.GetSetting("Connect").SetValue(false, "Enabled");
      }
    }
    #endregion
  }
}
