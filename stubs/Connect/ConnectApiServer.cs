// Stands in for the Connect API server, which the Connect client reports its sources and transfer
// progress to. It listens on 127.0.0.1, keeps clients, sessions, sources, events and subscriptions
// in memory and answers the requests of the client under <address>/api/1.0/connect/.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace ConnectServer
{
    public class ConnectApiServer : IDisposable
    {
        private const string ROOT = "/api/1.0/connect/";
        private const string SESSION_COOKIE = "session";

        private readonly HttpListener m_Listener = new HttpListener();
        private readonly object m_Lock = new object();
        /// <summary>
        /// Session cookie value to client id: the session is the identity of a client.
        /// </summary>
        private readonly Dictionary<string, string> m_Sessions = new Dictionary<string, string>();
        private readonly Dictionary<string, JObject> m_Clients = new Dictionary<string, JObject>();
        private readonly Dictionary<string, JObject> m_Sources = new Dictionary<string, JObject>();
        /// <summary>
        /// Source id to the id of the client that registered it.
        /// </summary>
        private readonly Dictionary<string, string> m_SourceOwners = new Dictionary<string, string>();
        private readonly Dictionary<string, JObject> m_Events = new Dictionary<string, JObject>();
        /// <summary>
        /// Pairs of subscriber id and the id of the client it follows.
        /// </summary>
        private readonly List<Tuple<string, string>> m_Subscriptions = new List<Tuple<string, string>>();

        public int Port { get; private set; }

        /// <summary>
        /// The server address, as the setting License/ApiServer holds it.
        /// </summary>
        public string Address
        {
            get { return "http://127.0.0.1:" + Port; }
        }

        /// <summary>
        /// Starts listening on the given port, or on a free one when port is 0.
        /// </summary>
        public ConnectApiServer(int port = 0)
        {
            Port = port > 0 ? port : FreePort();
            m_Listener.Prefixes.Add(Address + "/");
            m_Listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        #region State

        /// <summary>
        /// Registers a client, as POST clients does, and returns its id.
        /// </summary>
        public string AddClient(string app, string name)
        {
            lock (m_Lock)
            {
                string id = Guid.NewGuid().ToString("N");
                m_Clients[id] = new JObject { ["id"] = id, ["app"] = app, ["name"] = name };
                return id;
            }
        }

        /// <summary>
        /// Lets the subscriber follow the client, as a paired device does.
        /// </summary>
        public void Subscribe(string subscriberId, string clientId)
        {
            lock (m_Lock)
            {
                m_Subscriptions.Add(Tuple.Create(subscriberId, clientId));
            }
        }

        public JObject GetClient(string clientId)
        {
            lock (m_Lock)
            {
                return m_Clients.ContainsKey(clientId) ? DescribeClient(clientId) : null;
            }
        }

        public JObject[] GetSources(string clientId)
        {
            lock (m_Lock)
            {
                return m_SourceOwners.Where(owner => owner.Value == clientId).Select(owner => (JObject)m_Sources[owner.Key].DeepClone()).ToArray();
            }
        }

        public JObject[] GetEvents(string sourceId)
        {
            lock (m_Lock)
            {
                return m_Events.Values.Where(e => (string)e["sourceId"] == sourceId).Select(e => (JObject)e.DeepClone()).ToArray();
            }
        }

        #endregion

        #region Requests

        private void Listen()
        {
            while (m_Listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = m_Listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            int status;
            JToken body = null;
            try
            {
                string path = request.Url.AbsolutePath;
                string[] route = path.StartsWith(ROOT) ? path.Substring(ROOT.Length).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries) : new string[0];
                JObject content = null;
                if (request.HasEntityBody)
                {
                    using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                    {
                        string text = reader.ReadToEnd();
                        content = text.Length > 0 ? JObject.Parse(text) : null;
                    }
                }
                lock (m_Lock)
                {
                    string session = request.Cookies[SESSION_COOKIE]?.Value;
                    string clientId = session != null && m_Sessions.TryGetValue(session, out string id) ? id : null;
                    status = Route(request.HttpMethod, route, content, clientId, response, out body);
                }
            }
            catch (JsonException)
            {
                status = 400;
            }
            response.StatusCode = status;
            if (body != null)
            {
                byte[] buffer = Encoding.UTF8.GetBytes(body.ToString(Formatting.None));
                response.ContentType = "application/json";
                response.ContentLength64 = buffer.Length;
                response.OutputStream.Write(buffer, 0, buffer.Length);
            }
            response.Close();
        }

        /// <summary>
        /// Answers one request; clientId is the client of the session cookie, or null. Called
        /// under the lock.
        /// </summary>
        private int Route(string method, string[] route, JObject content, string clientId, HttpListenerResponse response, out JToken body)
        {
            body = null;
            string resource = route.Length > 0 ? route[0] : string.Empty;
            string id = route.Length > 1 ? route[1] : null;

            if (method == "POST" && resource == "clients" && id == null)
            {
                string newClientId = AddClient((string)content?["app"], (string)content?["name"]);
                string session = Guid.NewGuid().ToString("N");
                m_Sessions[session] = newClientId;
                response.AppendHeader("Set-Cookie", SESSION_COOKIE + "=" + session + "; Path=/");
                body = DescribeClient(newClientId);
                return 201;
            }
            // Every other request acts for the client of the session.
            if (clientId == null)
            {
                return 403;
            }
            if (method == "GET" && resource == "clients" && id == "me")
            {
                body = DescribeClient(clientId);
                return 200;
            }
            if (resource == "sources" && content != null)
            {
                if (method == "POST" && id == null)
                {
                    var source = (JObject)content.DeepClone();
                    source["id"] = Guid.NewGuid().ToString("N");
                    m_Sources[(string)source["id"]] = source;
                    m_SourceOwners[(string)source["id"]] = clientId;
                    body = source;
                    return 201;
                }
                if (method == "PUT")
                {
                    var sources = m_SourceOwners.Where(owner => owner.Value == clientId && (id == null || owner.Key == id)).Select(owner => m_Sources[owner.Key]).ToArray();
                    if (id != null && sources.Length == 0)
                    {
                        return 404;
                    }
                    foreach (var source in sources)
                    {
                        Merge(source, content);
                    }
                    body = id != null ? (JToken)sources[0] : new JArray(sources);
                    return 200;
                }
            }
            if (resource == "events" && content != null)
            {
                if (method == "POST" && id == null)
                {
                    string sourceId = (string)content["sourceId"];
                    if (sourceId == null || !m_SourceOwners.TryGetValue(sourceId, out string owner) || owner != clientId)
                    {
                        return 404;
                    }
                    var connectEvent = (JObject)content.DeepClone();
                    connectEvent["id"] = Guid.NewGuid().ToString("N");
                    m_Events[(string)connectEvent["id"]] = connectEvent;
                    body = connectEvent;
                    return 201;
                }
                if (method == "PUT" && id != null)
                {
                    if (!m_Events.TryGetValue(id, out JObject connectEvent) || m_SourceOwners[(string)connectEvent["sourceId"]] != clientId)
                    {
                        return 404;
                    }
                    // An update older than the one kept (lower sequence) is not applied.
                    if ((int?)content["sequence"] > (int?)connectEvent["sequence"])
                    {
                        Merge(connectEvent, content);
                    }
                    body = connectEvent;
                    return 200;
                }
            }
            if (method == "DELETE" && resource == "subscriptions" && id != null)
            {
                return m_Subscriptions.RemoveAll(s => s.Item1 == id && s.Item2 == clientId) > 0 ? 204 : 404;
            }
            return content == null && (resource == "sources" || resource == "events") ? 400 : 404;
        }

        private JObject DescribeClient(string clientId)
        {
            var client = (JObject)m_Clients[clientId].DeepClone();
            client["subscribers"] = new JArray(m_Subscriptions.Where(s => s.Item2 == clientId).Select(s => m_Clients[s.Item1].DeepClone()));
            client["subscriptions"] = new JArray(m_Subscriptions.Where(s => s.Item1 == clientId).Select(s => m_Clients[s.Item2].DeepClone()));
            return client;
        }

        private static void Merge(JObject target, JObject update)
        {
            foreach (var property in update.Properties().Where(property => property.Name != "id" && property.Name != "sourceId"))
            {
                target[property.Name] = property.Value.DeepClone();
            }
        }

        #endregion

        public void Dispose()
        {
            m_Listener.Stop();
            m_Listener.Close();
        }
    }
}
