// Base of the stand-ins for the outside services (absent here): an HTTP/1.1 server on 127.0.0.1 at a free port, whatever
// host the request names. Requests are handled one at a time (bodies up to 64 MB); it stops when disposed or when its
// lifetime ends, whichever comes first.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace ServiceServers
{
    public abstract class ServiceServer : IDisposable
    {
        const int MaxBody = 64 << 20;
        readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        readonly Timer lifetime;
        readonly List<string> requests = new List<string>();
        protected readonly object Gate = new object();

        protected ServiceServer(int lifetimeSeconds = 300)
        {
            listener.Start();
            Address = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
            lifetime = new Timer(_ => Dispose(), null, lifetimeSeconds * 1000, Timeout.Infinite);
            Task.Run(Accept);
        }

        /// <summary>"http://127.0.0.1:port"</summary>
        public string Address { get; private set; }

        /// <summary>While set, the requests that come wait (a minute at most) before they are handled: a slow connection</summary>
        public volatile bool Hold;

        /// <summary>"METHOD /path" of each request, in the order they came</summary>
        public string[] Requests { get { lock (Gate) return requests.ToArray(); } }

        public void Dispose()
        {
            lifetime.Dispose();
            listener.Stop();
        }

        protected abstract Response Handle(Request request);

        async Task Accept()
        {
            while (true)
            {
                TcpClient client;
                try { client = await listener.AcceptTcpClientAsync(); }
                catch (Exception) { return; }
                _ = Task.Run(() => Serve(client));
            }
        }

        // The requests of one connection, until either side closes it
        void Serve(TcpClient client)
        {
            using (client)
            using (Stream stream = client.GetStream())
            {
                try
                {
                    Request request;
                    while ((request = Request.Read(stream, MaxBody)) != null)
                    {
                        Response response;
                        lock (Gate) requests.Add(request.Method + " " + request.Path);
                        for (DateTime end = DateTime.Now.AddMinutes(1); Hold && DateTime.Now < end; ) Thread.Sleep(10);
                        try
                        {
                            lock (Gate) response = Handle(request);
                        }
                        catch (Exception e) { response = Response.Json(500, new { error = e.Message }); }
                        bool close = request.Headers.GetValueOrDefault("Connection", "").ToLowerInvariant() == "close";
                        // The reason phrase comes from the status range alone, so 201 reads "OK"
                        // and 404 or 500 read "Error"; real HTTP servers send each code's own
                        // phrase, though clients that read only the number see no difference.
                        var head = new StringBuilder("HTTP/1.1 " + response.Status + " " + (response.Status < 300 ? "OK" : response.Status < 400 ? "Found" : "Error") + "\r\n");
                        head.Append("Content-Type: " + response.ContentType + "\r\nContent-Length: " + response.Body.Length + "\r\n");
                        foreach (KeyValuePair<string, string> h in response.Headers) head.Append(h.Key + ": " + h.Value + "\r\n");
                        head.Append(close ? "Connection: close\r\n\r\n" : "\r\n");
                        byte[] headBytes = Encoding.UTF8.GetBytes(head.ToString());
                        stream.Write(headBytes, 0, headBytes.Length);
                        stream.Write(response.Body, 0, response.Body.Length);
                        if (close) return;
                    }
                }
                catch (Exception) { }
            }
        }

        // A new random token or id
        protected static string NewToken(int length = 24)
        {
            const string chars = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
            var sb = new StringBuilder();
            byte[] random = new byte[length];
            System.Security.Cryptography.RandomNumberGenerator.Fill(random);
            foreach (byte b in random) sb.Append(chars[b % chars.Length]);
            return sb.ToString();
        }
    }

    public sealed class Request
    {
        public string Method;
        public string Path;                 // unescaped, with repeated slashes made one
        public Dictionary<string, string> Query = new Dictionary<string, string>();
        public Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public byte[] Body;
        public Dictionary<string, string> Form = new Dictionary<string, string>();  // url-encoded or multipart text fields
        public List<Part> Parts = new List<Part>();                                   // multipart parts

        public sealed class Part
        {
            public string Name, FileName, ContentType;
            public byte[] Data;
        }

        /// <summary>The bearer token of the Authorization header, or null</summary>
        public string Bearer
        {
            get
            {
                string auth;
                return Headers.TryGetValue("Authorization", out auth) && auth.StartsWith("Bearer ") ? auth.Substring(7).Trim() : null;
            }
        }

        public string Text { get { return Encoding.UTF8.GetString(Body); } }

        // The next request on the connection, or null when it was closed
        internal static Request Read(Stream stream, int maxBody)
        {
            string line = ReadLine(stream);
            // An empty line where the request line should be ends the connection here, while
            // HTTP/1.1 asks servers to skip at least one such leading blank line.
            if (string.IsNullOrEmpty(line)) return null;
            string[] parts = line.Split(' ');
            if (parts.Length != 3) throw new InvalidDataException("bad request line: " + line);
            var request = new Request { Method = parts[0] };
            while ((line = ReadLine(stream)) != "")
            {
                int colon = line == null ? -1 : line.IndexOf(':');
                if (colon < 0) throw new InvalidDataException("bad header line");
                // A repeated header keeps only its last value, where HTTP joins repeated
                // list-valued headers such as Accept with commas.
                request.Headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
            }
            string raw = parts[1];
            int q = raw.IndexOf('?');
            string path = q < 0 ? raw : raw.Substring(0, q);
            while (path.Contains("//")) path = path.Replace("//", "/");
            request.Path = Uri.UnescapeDataString(path);
            if (q >= 0) Decode(raw.Substring(q + 1), request.Query);
            var body = new MemoryStream();
            if (request.Headers.GetValueOrDefault("Transfer-Encoding", "").ToLowerInvariant() == "chunked")
            {
                int size;
                while ((size = Convert.ToInt32(ReadLine(stream).Split(';')[0], 16)) > 0)
                {
                    if (body.Length + size > maxBody) throw new InvalidDataException("body too large");
                    Copy(stream, body, size);
                    ReadLine(stream);
                }
                while (!string.IsNullOrEmpty(ReadLine(stream))) { }
            }
            else
            {
                int length = int.Parse(request.Headers.GetValueOrDefault("Content-Length", "0"));
                if (length > maxBody) throw new InvalidDataException("body too large");
                Copy(stream, body, length);
            }
            request.Body = body.ToArray();
            string type = request.Headers.GetValueOrDefault("Content-Type", "");
            if (type.StartsWith("application/x-www-form-urlencoded")) Decode(request.Text, request.Form);
            else if (type.StartsWith("multipart/")) request.ReadParts(type);
            return request;
        }

        static string ReadLine(Stream stream)
        {
            var line = new List<byte>();
            int b;
            while ((b = stream.ReadByte()) != -1 && b != '\n')
                if (b != '\r' && line.Count < 65536) line.Add((byte)b);
            return b == -1 && line.Count == 0 ? null : Encoding.UTF8.GetString(line.ToArray());
        }

        static void Copy(Stream from, Stream to, int count)
        {
            byte[] buffer = new byte[65536];
            int n;
            while (count > 0 && (n = from.Read(buffer, 0, Math.Min(buffer.Length, count))) > 0)
            {
                to.Write(buffer, 0, n);
                count -= n;
            }
            if (count > 0) throw new EndOfStreamException();
        }

        static void Decode(string s, Dictionary<string, string> into)
        {
            foreach (string pair in s.Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = pair.IndexOf('=');
                string key = eq < 0 ? pair : pair.Substring(0, eq), value = eq < 0 ? "" : pair.Substring(eq + 1);
                into[WebUtility.UrlDecode(key)] = WebUtility.UrlDecode(value);
            }
        }

        // multipart/form-data or multipart/related: parts between "--boundary" lines, each with its headers
        void ReadParts(string contentType)
        {
            string boundary = null;
            foreach (string p in contentType.Split(';'))
                if (p.Trim().StartsWith("boundary=")) boundary = p.Trim().Substring(9).Trim('"');
            if (boundary == null) throw new InvalidDataException("multipart without boundary");
            byte[] delimiter = Encoding.ASCII.GetBytes("--" + boundary);
            int at = IndexOf(Body, delimiter, 0);
            while (at >= 0)
            {
                int start = at + delimiter.Length;
                if (start + 1 < Body.Length && Body[start] == '-' && Body[start + 1] == '-') break;
                int headEnd = IndexOf(Body, Encoding.ASCII.GetBytes("\r\n\r\n"), start);
                int next = IndexOf(Body, delimiter, headEnd);
                if (headEnd < 0 || next < 0) throw new InvalidDataException("truncated multipart body");
                var part = new Part { ContentType = "text/plain" };
                foreach (string line in Encoding.UTF8.GetString(Body, start, headEnd - start).Split("\r\n"))
                {
                    int colon = line.IndexOf(':');
                    if (colon < 0) continue;
                    string name = line.Substring(0, colon).Trim().ToLowerInvariant(), value = line.Substring(colon + 1).Trim();
                    if (name == "content-type") part.ContentType = value;
                    if (name != "content-disposition") continue;
                    foreach (string attr in value.Split(';'))
                    {
                        string a = attr.Trim();
                        if (a.StartsWith("name=")) part.Name = a.Substring(5).Trim('"');
                        if (a.StartsWith("filename=")) part.FileName = a.Substring(9).Trim('"');
                    }
                }
                int dataStart = headEnd + 4, dataEnd = next - 2;   // the CRLF before the delimiter
                part.Data = new byte[Math.Max(0, dataEnd - dataStart)];
                Array.Copy(Body, dataStart, part.Data, 0, part.Data.Length);
                Parts.Add(part);
                if (part.Name != null && part.FileName == null) Form[part.Name] = Encoding.UTF8.GetString(part.Data);
                at = next;
            }
        }

        static int IndexOf(byte[] data, byte[] pattern, int from)
        {
            for (int i = Math.Max(0, from); i <= data.Length - pattern.Length; i++)
            {
                int j = 0;
                while (j < pattern.Length && data[i + j] == pattern[j]) j++;
                if (j == pattern.Length) return i;
            }
            return -1;
        }
    }

    public sealed class Response
    {
        public int Status = 200;
        public string ContentType = "application/json";
        public byte[] Body = new byte[0];
        public Dictionary<string, string> Headers = new Dictionary<string, string>();

        public static Response Json(int status, object value)
        {
            return new Response { Status = status, Body = JsonSerializer.SerializeToUtf8Bytes(value) };
        }

        public static Response Bytes(byte[] data, string contentType = "application/octet-stream")
        {
            return new Response { Body = data, ContentType = contentType };
        }

        public static Response Redirect(string location)
        {
            var r = new Response { Status = 302, ContentType = "text/html" };
            r.Headers["Location"] = location;
            return r;
        }

        public static Response Error(int status, string error)
        {
            return Json(status, new { error = error });
        }
    }
}
