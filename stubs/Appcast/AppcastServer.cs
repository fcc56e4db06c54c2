// Stands in for the update feed server, which cannot be had. It listens on 127.0.0.1 and serves one appcast
// (Sparkle RSS) made from the versions it is given at <address>/appcast.xml, the address the setting
// AlternativeUpdateLocation holds.
using System;
using System.Globalization;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using ConnectServer;

namespace UpdateServer
{
    public class AppcastServer : IDisposable
    {
        private static readonly XNamespace SparkleNamespace = "http://www.andymatuschak.org/xml-namespaces/sparkle";

        private readonly HttpListener m_Listener = new HttpListener();
        private readonly byte[] m_Appcast;

        public int Port { get; private set; }

        /// <summary>
        /// The feed address.
        /// </summary>
        public string Address
        {
            get { return "http://127.0.0.1:" + Port + "/appcast.xml"; }
        }

        /// <summary>
        /// Serves one item for each version: the version as the feed writes it (e.g. "20.3.1.5b" for a beta)
        /// and its publication date. The download link is an address on this server that answers 404.
        /// </summary>
        public AppcastServer(params Tuple<string, DateTime>[] versions)
        {
            Port = ConnectApiServer.FreePort();
            var channel = new XElement("channel", new XElement("title", "Updates"));
            foreach (var version in versions)
            {
                channel.Add(new XElement("item",
                    new XElement("title", "Version " + version.Item1),
                    new XElement("pubDate", version.Item2.ToUniversalTime().ToString("ddd, dd MMM yyyy HH:mm:ss 'GMT'", CultureInfo.InvariantCulture)),
                    new XElement("enclosure",
                        new XAttribute("url", "http://127.0.0.1:" + Port + "/download/" + version.Item1),
                        new XAttribute(SparkleNamespace + "version", version.Item1),
                        new XAttribute("type", "application/octet-stream"))));
            }
            var rss = new XElement("rss", new XAttribute("version", "2.0"), new XAttribute(XNamespace.Xmlns + "sparkle", SparkleNamespace), channel);
            m_Appcast = Encoding.UTF8.GetBytes(new XDocument(rss).ToString());

            m_Listener.Prefixes.Add("http://127.0.0.1:" + Port + "/");
            m_Listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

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
            HttpListenerResponse response = context.Response;
            if (context.Request.Url.AbsolutePath == "/appcast.xml")
            {
                response.StatusCode = 200;
                response.ContentType = "application/rss+xml";
                response.ContentLength64 = m_Appcast.Length;
                response.OutputStream.Write(m_Appcast, 0, m_Appcast.Length);
            }
            else
            {
                response.StatusCode = 404;
            }
            response.Close();
        }

        public void Dispose()
        {
            m_Listener.Stop();
            m_Listener.Close();
        }
    }
}
