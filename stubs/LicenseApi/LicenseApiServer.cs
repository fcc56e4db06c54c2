// Stands in for the licence web API (trials, licences, migrations and purchases under <address>/api/1.0/),
// which cannot be had. It listens on 127.0.0.1 and refuses every request: a trial is known for every e-mail
// (200 on the trial look-up, so none is eligible), and every other request finds no key (404).
using System;
using System.Net;
using System.Text;
using System.Threading;
using ConnectServer;

namespace LicenseServer
{
    public class LicenseApiServer : IDisposable
    {
        private const string TRIALS = "/api/1.0/trials/";

        private readonly HttpListener m_Listener = new HttpListener();

        public int Port { get; private set; }

        /// <summary>
        /// The server address, as the setting License/ApiServer holds it.
        /// </summary>
        public string Address
        {
            get { return "http://127.0.0.1:" + Port; }
        }

        public LicenseApiServer()
        {
            Port = ConnectApiServer.FreePort();
            m_Listener.Prefixes.Add(Address + "/");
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
                ThreadPool.QueueUserWorkItem(_ => Refuse(context));
            }
        }

        private static void Refuse(HttpListenerContext context)
        {
            HttpListenerResponse response = context.Response;
            if (context.Request.HttpMethod == "GET" && context.Request.Url.AbsolutePath.StartsWith(TRIALS))
            {
                byte[] body = Encoding.UTF8.GetBytes("{\"result\":\"A trial was already given for this e-mail.\"}");
                response.StatusCode = 200;
                response.ContentType = "application/json";
                response.ContentLength64 = body.Length;
                response.OutputStream.Write(body, 0, body.Length);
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
