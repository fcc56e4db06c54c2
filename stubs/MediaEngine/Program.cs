// Stands in for the media engine, the separate program that the installer puts beside the
// application and that extracts stills and metadata from clips. Started as the application starts
// the engine (MediaEngine.exe [--debug] --server.address=127.0.0.1 --server.port=<port> ...; the
// licence key, data folder and --me.clear-cache are accepted and not used), it listens on
// 127.0.0.1 at that port, prints "Media Engine started" once listening and answers:
//   GET /status           {"status":"UP"}
//   GET /metadata?uri=... what it can read from the file itself: size, container from the
//                         extension, dates (for a folder, from its files)
//   PUT /stills           one blank placeholder image a requested position, of the requested size
//                         and format, written under the output folder with the file-name pattern
// A listener that cannot start prints "APPLICATION FAILED TO START" and ends with exit code 1.
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace MediaEngineServer
{
    public static class Program
    {
        private static readonly Dictionary<string, string> m_Formats = new Dictionary<string, string>
        {
            { "R3D", "REDCODE" }, { "ARI", "ARRIRAW" }, { "ARX", "ARRIRAW" }
        };

        private static readonly Dictionary<string, Tuple<ImageFormat, string>> m_ImageFormats = new Dictionary<string, Tuple<ImageFormat, string>>
        {
            { "jpg", Tuple.Create(ImageFormat.Jpeg, "image/jpeg") },
            { "jpeg", Tuple.Create(ImageFormat.Jpeg, "image/jpeg") },
            { "png", Tuple.Create(ImageFormat.Png, "image/png") },
            { "bmp", Tuple.Create(ImageFormat.Bmp, "image/bmp") },
            { "tif", Tuple.Create(ImageFormat.Tiff, "image/tiff") },
            { "tiff", Tuple.Create(ImageFormat.Tiff, "image/tiff") }
        };

        public static int Main(string[] args)
        {
            HttpListener listener = new HttpListener();
            try
            {
                listener.Prefixes.Add($"http://{Argument(args, "--server.address") ?? "127.0.0.1"}:{int.Parse(Argument(args, "--server.port"))}/");
                listener.Start();
            }
            catch (Exception e)
            {
                Console.WriteLine("APPLICATION FAILED TO START: " + e.Message);
                return 1;
            }

            Console.WriteLine("Media Engine started");
            while (true)
            {
                Answer(listener.GetContext());
            }
        }

        /// <summary>
        /// The value of "--name=value" among the arguments, or null.
        /// </summary>
        private static string Argument(string[] args, string name)
        {
            return args.Where(arg => arg.StartsWith(name + "=")).Select(arg => arg.Substring(name.Length + 1)).FirstOrDefault();
        }

        private static void Answer(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string route = request.HttpMethod + " " + request.Url.AbsolutePath.TrimEnd('/');
            JObject reply;
            try
            {
                if (route == "GET /status")
                {
                    reply = new JObject { ["status"] = "UP" };
                }
                else if (route == "GET /metadata")
                {
                    reply = MetaData(LocalPath(request.QueryString["uri"]));
                }
                else if (route == "PUT /stills")
                {
                    using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
                    {
                        reply = Stills(JObject.Parse(reader.ReadToEnd()));
                    }
                }
                else
                {
                    throw new FileNotFoundException("No route " + route);
                }
                context.Response.StatusCode = 200;
            }
            catch (FileNotFoundException e)
            {
                context.Response.StatusCode = 404;
                reply = new JObject { ["error"] = e.Message };
            }
            catch (Exception e)
            {
                context.Response.StatusCode = 400;
                reply = new JObject { ["error"] = e.Message };
            }

            byte[] body = Encoding.UTF8.GetBytes(reply.ToString());
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        private static string LocalPath(string uri)
        {
            return new Uri(uri).LocalPath;
        }

        private static JObject MetaData(string path)
        {
            FileInfo[] files = File.Exists(path) ? new[] { new FileInfo(path) }
                : Directory.Exists(path) ? new DirectoryInfo(path).GetFiles().OrderBy(file => file.Name).ToArray() : new FileInfo[0];
            if (files.Length == 0)
            {
                throw new FileNotFoundException("No clip at " + path);
            }

            FileInfo first = files[0];
            string container = first.Extension.TrimStart('.').ToUpperInvariant();
            return new JObject
            {
                ["format"] = m_Formats.TryGetValue(container, out string format) ? format : container,
                ["acquisitionTimestamp"] = first.LastWriteTimeUtc,
                ["containerInfo"] = new JObject { ["containerType"] = container, ["containerRoot"] = first.DirectoryName },
                ["additionalMetaData"] = new JObject
                {
                    ["file_size"] = files.Sum(file => file.Length),
                    ["creation_date"] = first.CreationTimeUtc,
                    ["modification_date"] = first.LastWriteTimeUtc
                }
            };
        }

        private static JObject Stills(JObject request)
        {
            JToken input = request["input"], output = request["output"];
            string clip = LocalPath((string)input["uri"]);
            if (!File.Exists(clip) && !Directory.Exists(clip))
            {
                throw new FileNotFoundException("No clip at " + clip);
            }

            string format = ((string)output["format"]).ToLowerInvariant();
            Tuple<ImageFormat, string> imageFormat = m_ImageFormats[format];
            // One still a position: "5%,50%,95%" gives three, a frame number one.
            int count = input["frames"] != null ? 1 : ((string)input["time"]).Split(',').Length;
            int width = (int)output["size"], height = width * 9 / 16;
            string folder = LocalPath((string)output["uri"]);
            Directory.CreateDirectory(folder);

            JArray thumbnails = new JArray();
            for (int index = 1; index <= count; index++)
            {
                string file = Path.Combine(folder, ((string)output["filename"]).Replace("{index}", index.ToString()) + "." + format);
                using (Bitmap still = new Bitmap(width, height))
                {
                    still.Save(file, imageFormat.Item1);
                }
                thumbnails.Add(new JObject { ["uri"] = new Uri(file).AbsoluteUri, ["mimeType"] = imageFormat.Item2, ["width"] = width, ["height"] = height, ["stitched"] = false });
            }

            return new JObject { ["thumbnails"] = thumbnails };
        }
    }
}
