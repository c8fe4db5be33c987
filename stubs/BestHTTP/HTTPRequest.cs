// Stand-in for BestHTTP's HTTPRequest and its enums/delegates (Asset Store HTTP client, absent here): a request sent for real through System.Net.Http; its finished callback runs on the main thread; it is an IEnumerator a coroutine can wait on.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace BestHTTP
{
    public enum HTTPMethods
    {
        Get,
        Head,
        Post,
        Put,
        Delete,
        Patch
    }

    public enum HTTPRequestStates
    {
        Initial,
        Queued,
        Processing,
        Finished,           // a response came (whatever its status code)
        Error,              // no response: the connection or the exchange failed; see Exception
        Aborted,
        ConnectionTimedOut,
        TimedOut            // no response within the time limit
    }

    public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);
    public delegate void OnUploadProgressDelegate(HTTPRequest originalRequest, long uploaded, long uploadLength);

    public sealed class HTTPRequest : IEnumerator
    {
        // Form parts in the order added: a text field (fileName null) or binary data.
        internal sealed class FormPart
        {
            public string name;
            public string fileName;
            public string mimeType;
            public byte[] data;
            public bool binary;
        }

        internal readonly List<KeyValuePair<string, string>> headers = new List<KeyValuePair<string, string>>();
        internal readonly List<FormPart> form = new List<FormPart>();
        volatile HTTPRequestStates state = HTTPRequestStates.Initial;

        public HTTPRequest(Uri uri, OnRequestFinishedDelegate callback) : this(uri, HTTPMethods.Get, callback) { }
        public HTTPRequest(Uri uri, HTTPMethods methodType) : this(uri, methodType, null) { }

        HTTPRequest(Uri uri, HTTPMethods methodType, OnRequestFinishedDelegate callback)
        {
            Uri = uri;
            MethodType = methodType;
            Callback = callback;
        }

        public Uri Uri { get; private set; }
        public HTTPMethods MethodType { get; set; }
        // The whole body as given; when set, the form fields and binary data are not sent.
        public byte[] RawData { get; set; }
        // Kept only: this stand-in has no response cache.
        public bool DisableCache { get; set; }
        public OnRequestFinishedDelegate Callback { get; set; }
        public OnUploadProgressDelegate OnUploadProgress { get; set; }
        // Null when no response came (State Error or TimedOut).
        public HTTPResponse Response { get; internal set; }
        public HTTPRequestStates State { get { return state; } internal set { state = value; } }
        public Exception Exception { get; internal set; }

        // Adds a value to the header (a header may have several).
        public void AddHeader(string name, string value)
        {
            lock (headers) headers.Add(new KeyValuePair<string, string>(name, value));
        }

        public void AddField(string fieldName, string value)
        {
            form.Add(new FormPart { name = fieldName, data = Encoding.UTF8.GetBytes(value ?? string.Empty), mimeType = "text/plain; charset=utf-8" });
        }

        public void AddBinaryData(string fieldName, byte[] content, string fileName, string mimeType)
        {
            form.Add(new FormPart
            {
                name = fieldName,
                data = content ?? new byte[0],
                fileName = fileName ?? fieldName,
                mimeType = mimeType ?? "application/octet-stream",
                binary = true
            });
        }

        // Queues the request; it runs on a worker and its callback comes from HTTPManager's updater.
        public HTTPRequest Send()
        {
            if (state == HTTPRequestStates.Initial) HTTPManager.SendRequest(this);
            return this;
        }

        // The body as BestHTTP forms it: RawData; otherwise multipart/form-data when there is binary data (or a field
        // longer than 256 characters), application/x-www-form-urlencoded for plain fields; null when there is nothing.
        internal byte[] BuildBody(out string contentType)
        {
            contentType = null;
            if (RawData != null) return RawData;
            if (form.Count == 0) return null;
            bool multipart = false;
            foreach (FormPart p in form)
                if (p.binary || p.data.Length > 256) multipart = true;
            if (!multipart)
            {
                StringBuilder sb = new StringBuilder();
                foreach (FormPart p in form)
                {
                    if (sb.Length > 0) sb.Append('&');
                    sb.Append(Uri.EscapeDataString(p.name)).Append('=').Append(Uri.EscapeDataString(Encoding.UTF8.GetString(p.data)));
                }
                contentType = "application/x-www-form-urlencoded";
                return Encoding.UTF8.GetBytes(sb.ToString());
            }
            string boundary = "BestHTTP_" + Guid.NewGuid().ToString("N");
            contentType = "multipart/form-data; boundary=\"" + boundary + "\"";
            using (MemoryStream ms = new MemoryStream())
            {
                foreach (FormPart p in form)
                {
                    StringBuilder head = new StringBuilder();
                    head.Append("--").Append(boundary).Append("\r\n");
                    head.Append("Content-Disposition: form-data; name=\"").Append(p.name).Append('"');
                    if (p.binary) head.Append("; filename=\"").Append(p.fileName).Append('"');
                    head.Append("\r\n");
                    head.Append("Content-Type: ").Append(p.mimeType).Append("\r\n");
                    head.Append("Content-Length: ").Append(p.data.Length).Append("\r\n\r\n");
                    byte[] h = Encoding.UTF8.GetBytes(head.ToString());
                    ms.Write(h, 0, h.Length);
                    ms.Write(p.data, 0, p.data.Length);
                    ms.Write(new byte[] { 13, 10 }, 0, 2);
                }
                byte[] end = Encoding.UTF8.GetBytes("--" + boundary + "--\r\n");
                ms.Write(end, 0, end.Length);
                return ms.ToArray();
            }
        }

        internal List<KeyValuePair<string, string>> HeaderList()
        {
            lock (headers) return new List<KeyValuePair<string, string>>(headers);
        }

        // IEnumerator: a coroutine waiting on the request resumes once its callback has run.
        public object Current { get { return null; } }
        public bool MoveNext() { return state < HTTPRequestStates.Finished; }
        public void Reset() { throw new NotImplementedException(); }
    }
}
