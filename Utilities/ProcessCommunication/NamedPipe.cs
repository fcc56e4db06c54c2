using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using log4net;
using Newtonsoft.Json;

namespace Utilities.ProcessCommunication
{
    /// <summary>
    /// Passes values between processes on one machine through a named pipe: the server side raises
    /// OnRequest for each value a client sends with Send. A value travels as JSON, one value a
    /// connection.
    /// </summary>
    public class NamedPipe<T>
    {
        private static readonly ILog m_Logger = LogManager.GetLogger(typeof(NamedPipe<T>));

        /// <summary>
        /// How long Send waits for the server to accept the connection.
        /// </summary>
        private const int CONNECT_TIMEOUT = 5000;

        private readonly string m_PipeName;
        private Thread m_ServerThread;

        /// <summary>
        /// Raised on the pipe's own thread for each value received.
        /// </summary>
        public event Action<T> OnRequest;

        public NamedPipe(string pipeName)
        {
            m_PipeName = pipeName;
        }

        /// <summary>
        /// Starts listening on a background thread; the server lives as long as the process.
        /// </summary>
        public void Start()
        {
            if (m_ServerThread != null)
            {
                return;
            }

            m_ServerThread = new Thread(Listen) { IsBackground = true, Name = "NamedPipe " + m_PipeName };
            m_ServerThread.Start();
        }

        private void Listen()
        {
            while (true)
            {
                try
                {
                    string json;
                    using (var server = new NamedPipeServerStream(m_PipeName, PipeDirection.In, NamedPipeServerStream.MaxAllowedServerInstances))
                    {
                        server.WaitForConnection();
                        using (var reader = new StreamReader(server, Encoding.UTF8))
                        {
                            json = reader.ReadToEnd();
                        }
                    }

                    OnRequest?.Invoke(JsonConvert.DeserializeObject<T>(json));
                }
                catch (Exception e)
                {
                    m_Logger.Error($"Exception occured on pipe '{m_PipeName}'. Error: {e.Message}");
                    Thread.Sleep(100);
                }
            }
        }

        /// <summary>
        /// Sends one value to the server listening on the pipe name; throws when no server accepts
        /// it in time.
        /// </summary>
        public static void Send(string pipeName, T request)
        {
            using (var client = new NamedPipeClientStream(".", pipeName, PipeDirection.Out))
            {
                client.Connect(CONNECT_TIMEOUT);
                using (var writer = new StreamWriter(client, new UTF8Encoding(false)))
                {
                    writer.Write(JsonConvert.SerializeObject(request));
                }
            }
        }
    }
}
