// Stands in for the crash-report service (Sentry), which cannot be had. Started as
// CrashReports.exe [--port=<port>] [--folder=<folder>] (port 8090 and the folder "CrashReports"
// below the current one when not given), it listens on 127.0.0.1 at that port and prints the DSN
// to put into the setting License/SentryDsn. The reporting SDK posts each report as an envelope
// to /api/<project>/envelope/ (gzip or plain); the stand-in answers 200 and keeps the envelope's
// items in <folder>/<event id>/: the event as event.json, the user feedback the crash dialog
// added as feedback.json (kept under the event it names), attachments such as the log under their
// own file names, any other item as <type>.json. Envelopes that name no event go to
// <folder>/other/.
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;

namespace CrashReportServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = int.Parse(Argument(args, "--port") ?? "8090");
            string folder = Path.GetFullPath(Argument(args, "--folder") ?? "CrashReports");
            HttpListener listener = new HttpListener();
            try
            {
                listener.Prefixes.Add($"http://127.0.0.1:{port}/");
                listener.Start();
            }
            catch (Exception e)
            {
                Console.WriteLine("The crash-report stand-in could not start: " + e.Message);
                return 1;
            }

            Console.WriteLine($"Crash reports to {folder}; DSN http://report@127.0.0.1:{port}/1");
            while (true)
            {
                Answer(listener.GetContext(), folder);
            }
        }

        /// <summary>
        /// The value of "--name=value" among the arguments, or null.
        /// </summary>
        private static string Argument(string[] args, string name)
        {
            return args.Where(arg => arg.StartsWith(name + "=")).Select(arg => arg.Substring(name.Length + 1)).FirstOrDefault();
        }

        private static void Answer(HttpListenerContext context, string folder)
        {
            HttpListenerRequest request = context.Request;
            try
            {
                if (request.HttpMethod != "POST" || !request.Url.AbsolutePath.TrimEnd('/').EndsWith("/envelope"))
                {
                    throw new FileNotFoundException("No route " + request.HttpMethod + " " + request.Url.AbsolutePath);
                }

                Stream body = request.InputStream;
                if (request.Headers["Content-Encoding"] == "gzip")
                {
                    body = new GZipStream(body, CompressionMode.Decompress);
                }

                using (MemoryStream envelope = new MemoryStream())
                {
                    body.CopyTo(envelope);
                    Keep(envelope.ToArray(), folder);
                }
                context.Response.StatusCode = 200;
            }
            catch (FileNotFoundException e)
            {
                Console.WriteLine(e.Message);
                context.Response.StatusCode = 404;
            }
            catch (Exception e)
            {
                Console.WriteLine("Refused a report: " + e.Message);
                context.Response.StatusCode = 400;
            }
            context.Response.Close();
        }

        /// <summary>
        /// An envelope is a header line, then for each item a header line and its payload: as many
        /// bytes as the item header's length, or else up to the end of the line.
        /// </summary>
        private static void Keep(byte[] envelope, string folder)
        {
            int position = 0;
            JObject header = JObject.Parse(Line(envelope, ref position));
            List<Tuple<JObject, byte[]>> items = new List<Tuple<JObject, byte[]>>();
            while (position < envelope.Length)
            {
                string itemLine = Line(envelope, ref position);
                if (itemLine.Trim().Length == 0)
                {
                    continue;
                }

                JObject itemHeader = JObject.Parse(itemLine);
                byte[] payload;
                if (itemHeader["length"] != null)
                {
                    payload = envelope.Skip(position).Take((int)itemHeader["length"]).ToArray();
                    position = Math.Min(envelope.Length, position + payload.Length + 1);
                }
                else
                {
                    payload = Encoding.UTF8.GetBytes(Line(envelope, ref position));
                }
                items.Add(Tuple.Create(itemHeader, payload));
            }

            // The feedback is sent in an envelope of its own that names the event it belongs to.
            string eventId = items.Where(item => (string)item.Item1["type"] == "feedback")
                                  .Select(item => (string)JObject.Parse(Encoding.UTF8.GetString(item.Item2)).SelectToken("contexts.feedback.associated_event_id"))
                                  .FirstOrDefault() ?? (string)header["event_id"];
            string reportFolder = Path.Combine(folder, string.IsNullOrEmpty(eventId) ? "other" : eventId.Replace("-", string.Empty));
            Directory.CreateDirectory(reportFolder);
            foreach (Tuple<JObject, byte[]> item in items)
            {
                string type = (string)item.Item1["type"];
                string name = type == "attachment" ? Path.GetFileName((string)item.Item1["filename"] ?? "attachment") : type + ".json";
                File.WriteAllBytes(Path.Combine(reportFolder, name), item.Item2);
                Console.WriteLine($"Kept {name} in {reportFolder}");
            }
        }

        private static string Line(byte[] bytes, ref int position)
        {
            int end = Array.IndexOf(bytes, (byte)'\n', position);
            end = end < 0 ? bytes.Length : end;
            string line = Encoding.UTF8.GetString(bytes, position, end - position);
            position = end + 1;
            return line;
        }
    }
}
