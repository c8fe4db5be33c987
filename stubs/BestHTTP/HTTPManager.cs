// Stand-in for BestHTTP's HTTPManager (Asset Store HTTP client, absent here): sends requests through System.Net.Http on worker threads and hands their upload-progress and finished callbacks, in order, to the main thread through an updater GameObject.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace BestHTTP
{
    public static class HTTPManager
    {
        /// <summary>
        /// This stub cuts every request off after this fixed 60 s, whereas BestHTTP uses each
        /// request's own Timeout, which defaults to 60 s.
        /// </summary>
        static readonly TimeSpan RequestTimeout = TimeSpan.FromSeconds(60);
        static readonly HttpClient client = new HttpClient(new SocketsHttpHandler
        {
            AllowAutoRedirect = true,
            MaxAutomaticRedirections = 10,
            ConnectTimeout = TimeSpan.FromSeconds(20),
            AutomaticDecompression = DecompressionMethods.All
        }) { Timeout = Timeout.InfiniteTimeSpan };

        static readonly ConcurrentQueue<Action> mainThread = new ConcurrentQueue<Action>();
        static readonly object setupLock = new object();
        static HTTPUpdateDelegator updater;
        static int generation;

        // A host reset (Engine.Reset) starts a new run: callbacks of requests sent before it are dropped.
        static HTTPManager()
        {
            Engine.OnReset += () =>
            {
                Interlocked.Increment(ref generation);
                Action a;
                while (mainThread.TryDequeue(out a)) { }
            };
        }

        // Makes (once; again if it was destroyed) the "HTTP Update Delegator" GameObject whose Update runs the callbacks.
        public static void Setup()
        {
            lock (setupLock)
            {
                if (updater != null) return;
                GameObject go = new GameObject("HTTP Update Delegator");
                UnityEngine.Object.DontDestroyOnLoad(go);
                updater = go.AddComponent<HTTPUpdateDelegator>();
            }
        }

        internal static void SendRequest(HTTPRequest request)
        {
            lock (request)
            {
                if (request.State != HTTPRequestStates.Initial) return;
                request.State = HTTPRequestStates.Queued;
            }
            Setup();
            Task.Run(() => Process(request));
        }

        // Runs the queued main-thread work (progress and finished callbacks) in the order it came.
        internal static void OnUpdate()
        {
            Action a;
            while (mainThread.TryDequeue(out a))
            {
                try { a(); }
                catch (Exception e) { UnityEngine.Debug.LogError("BestHTTP callback: " + e); }
            }
        }

        static async Task Process(HTTPRequest request)
        {
            int sentIn = Volatile.Read(ref generation);
            request.State = HTTPRequestStates.Processing;
            HTTPRequestStates final;
            HTTPResponse response = null;
            Exception error = null;
            using (CancellationTokenSource cts = new CancellationTokenSource(RequestTimeout))
            {
                try
                {
                    using (HttpRequestMessage msg = new HttpRequestMessage(new HttpMethod(request.MethodType.ToString().ToUpperInvariant()), request.Uri))
                    {
                        string formType;
                        byte[] body = request.BuildBody(out formType);
                        if (body != null) msg.Content = new ProgressContent(request, body);
                        foreach (KeyValuePair<string, string> h in request.HeaderList())
                        {
                            if (body != null && IsContentHeader(h.Key))
                            {
                                if (formType != null && string.Equals(h.Key, "Content-Type", StringComparison.OrdinalIgnoreCase)) continue;
                                msg.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                            }
                            else if (!IsContentHeader(h.Key)) msg.Headers.TryAddWithoutValidation(h.Key, h.Value);
                        }
                        if (formType != null) msg.Content.Headers.TryAddWithoutValidation("Content-Type", formType);
                        using (HttpResponseMessage res = await client.SendAsync(msg, HttpCompletionOption.ResponseContentRead, cts.Token).ConfigureAwait(false))
                        {
                            byte[] data = await res.Content.ReadAsByteArrayAsync(cts.Token).ConfigureAwait(false);
                            // Only the status code and body are kept here, whereas BestHTTP's
                            // HTTPResponse also exposes the response headers.
                            response = new HTTPResponse((int)res.StatusCode, data);
                            final = HTTPRequestStates.Finished;
                        }
                    }
                }
                catch (OperationCanceledException e) when (cts.IsCancellationRequested)
                {
                    final = HTTPRequestStates.TimedOut;
                    error = new TimeoutException("BestHTTP: no response within " + RequestTimeout.TotalSeconds + " s", e);
                }
                catch (Exception e)
                {
                    final = HTTPRequestStates.Error;
                    error = e;
                }
            }
            if (sentIn != Volatile.Read(ref generation)) return;
            mainThread.Enqueue(() =>
            {
                request.Response = response;
                request.Exception = error;
                request.State = final;
                OnRequestFinishedDelegate cb = request.Callback;
                if (cb != null) cb(request, response);
            });
        }

        static bool IsContentHeader(string name)
        {
            return name.StartsWith("Content-", StringComparison.OrdinalIgnoreCase)
                || string.Equals(name, "Expires", StringComparison.OrdinalIgnoreCase)
                || string.Equals(name, "Last-Modified", StringComparison.OrdinalIgnoreCase)
                || string.Equals(name, "Allow", StringComparison.OrdinalIgnoreCase);
        }

        // The body, written in chunks; each chunk sent queues an upload-progress callback for the main thread.
        sealed class ProgressContent : HttpContent
        {
            const int Chunk = 16 * 1024;
            readonly HTTPRequest request;
            readonly byte[] body;

            public ProgressContent(HTTPRequest request, byte[] body)
            {
                this.request = request;
                this.body = body;
            }

            protected override async Task SerializeToStreamAsync(Stream stream, TransportContext context)
            {
                long sent = 0;
                do
                {
                    int n = (int)Math.Min(Chunk, body.Length - sent);
                    await stream.WriteAsync(body, (int)sent, n).ConfigureAwait(false);
                    sent += n;
                    OnUploadProgressDelegate progress = request.OnUploadProgress;
                    if (progress != null)
                    {
                        long uploaded = sent, length = body.Length;
                        mainThread.Enqueue(() => progress(request, uploaded, length));
                    }
                } while (sent < body.Length);
            }

            protected override bool TryComputeLength(out long length)
            {
                length = body.Length;
                return true;
            }
        }
    }

    // The updater behaviour on the "HTTP Update Delegator" GameObject.
    public class HTTPUpdateDelegator : MonoBehaviour
    {
        void Update()
        {
            HTTPManager.OnUpdate();
        }
    }
}
