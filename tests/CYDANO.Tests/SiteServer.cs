using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace CYDANO.Tests
{
    /// <summary>
    /// Stands in for the video sites: an HTTP proxy on 127.0.0.1 that answers any host with the pages and files
    /// a test gives it, and Range requests with 206 and the asked bytes unless ranges are turned off
    /// </summary>
    internal class SiteServer
    {
        /// <summary>
        /// Lazy starts the listener and sets the proxy once, on first use, even with tests running
        /// in parallel.
        /// </summary>
        private static readonly Lazy<SiteServer> instance = new Lazy<SiteServer>(() => new SiteServer());

        private readonly TcpListener listener;
        private readonly ConcurrentDictionary<string, Resource> resources = new ConcurrentDictionary<string, Resource>();

        /// <summary>The shared server; the tests' web requests go through it</summary>
        public static SiteServer Instance
        {
            get { return instance.Value; }
        }

        private SiteServer()
        {
            // Port 0 lets the system pick a free port; the chosen port is read back to build the
            // proxy address.
            listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // Every WebRequest of the process now goes to this listener whatever its host, so
            // made-up hosts resolve here.
            WebRequest.DefaultWebProxy = new WebProxy(string.Format("http://127.0.0.1:{0}/", ((IPEndPoint)listener.LocalEndpoint).Port));
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public class Resource
        {
            public byte[] Content;
            public string ContentType = "text/html";
            public bool SupportsRanges = true;
            /// <summary>Pause before each 64 KB sent</summary>
            public int DelayMilliseconds;
            /// <summary>Close the connection halfway through the content</summary>
            public bool Truncated;
            /// <summary>Requests that asked for a range, as section downloaders do</summary>
            public int RangeRequests;
            /// <summary>The Range header of the last of them</summary>
            public string LastRange;
            /// <summary>The bodies of the requests that reached it</summary>
            public readonly List<string> RequestBodies = new List<string>();
        }

        public Resource Serve(string url, string page)
        {
            return Serve(url, Encoding.UTF8.GetBytes(page), "text/html");
        }

        public Resource Serve(string url, byte[] content, string contentType)
        {
            var resource = new Resource { Content = content, ContentType = contentType };
            // Serving the same url again replaces its resource.
            resources[url] = resource;
            return resource;
        }

        public Resource Get(string url)
        {
            return resources[url];
        }

        private void Listen()
        {
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                // One thread per connection lets parallel sections be answered at once. Background
                // threads don't keep the test process alive.
                new Thread(() => Answer(client)) { IsBackground = true }.Start();
            }
        }

        private void Answer(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                try
                {
                    string[] requestLine = ReadLine(stream).Split(' ');
                    var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    for (string line = ReadLine(stream); line.Length > 0; line = ReadLine(stream))
                    {
                        int colon = line.IndexOf(':');
                        headers[line.Substring(0, colon)] = line.Substring(colon + 1).Trim();
                    }

                    // Through a proxy the request line carries the absolute url. A direct request
                    // carries only the path, so the url is rebuilt from Host.
                    string url = requestLine[1].StartsWith("/") ? "http://" + headers["Host"] + requestLine[1] : requestLine[1];
                    Resource resource;
                    if (!resources.TryGetValue(url, out resource))
                    {
                        Write(stream, "HTTP/1.1 404 Not Found\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
                        return;
                    }

                    string length;
                    if (headers.TryGetValue("Content-Length", out length))
                    {
                        // A client that sends Expect waits for 100 Continue before sending the
                        // body.
                        if (headers.ContainsKey("Expect"))
                            Write(stream, "HTTP/1.1 100 Continue\r\n\r\n");
                        var body = new byte[int.Parse(length)];
                        // Read may return fewer bytes than asked, so it loops until the whole body
                        // is in.
                        for (int read = 0; read < body.Length; )
                            read += stream.Read(body, read, body.Length - read);
                        lock (resource.RequestBodies)
                            resource.RequestBodies.Add(Encoding.UTF8.GetString(body));
                    }

                    long start = 0;
                    string range;
                    string status = "200 OK";
                    string contentRange = string.Empty;
                    if (resource.SupportsRanges && headers.TryGetValue("Range", out range))
                    {
                        Interlocked.Increment(ref resource.RangeRequests);
                        resource.LastRange = range;
                        // Only the start of the range is used and the rest of the content is
                        // always sent. A start past the content, such as 3 GiB on 3 MB, gets 416.
                        if (!long.TryParse(range.Substring("bytes=".Length).Split('-')[0], out start) || start >= resource.Content.Length)
                        {
                            Write(stream, "HTTP/1.1 416 Range Not Satisfiable\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
                            return;
                        }
                        status = "206 Partial Content";
                        // For start 1000 of 3145728 bytes this gives "bytes 1000-3145727/3145728"
                        // and a Content-Length of 3144728.
                        contentRange = string.Format("Content-Range: bytes {0}-{1}/{2}\r\n", start, resource.Content.Length - 1, resource.Content.Length);
                    }

                    Write(stream, string.Format("HTTP/1.1 {0}\r\nContent-Type: {1}\r\nContent-Length: {2}\r\n{3}Connection: close\r\n\r\n",
                        status, resource.ContentType, resource.Content.Length - start, contentRange));
                    // When Truncated, Content-Length still claims the full remainder but sending
                    // stops at half (1572864 of 3 MB), so the client sees the connection close
                    // early. A start past half sends no body.
                    for (long sent = start; sent < (resource.Truncated ? resource.Content.Length / 2 : resource.Content.Length); sent += 65536)
                    {
                        if (resource.DelayMilliseconds > 0)
                            Thread.Sleep(resource.DelayMilliseconds);
                        stream.Write(resource.Content, (int)sent, (int)Math.Min(65536, resource.Content.Length - sent));
                    }
                }
                catch (IOException)
                {
                    // the client went away: a cancelled or finished section
                }
            }
        }

        private static string ReadLine(Stream stream)
        {
            var line = new StringBuilder();
            // Reading byte by byte takes nothing past the header from the stream. CR is dropped,
            // and a closed stream ends the line.
            for (int b = stream.ReadByte(); b >= 0 && b != '\n'; b = stream.ReadByte())
            {
                if (b != '\r')
                    line.Append((char)b);
            }
            return line.ToString();
        }

        private static void Write(Stream stream, string text)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}
