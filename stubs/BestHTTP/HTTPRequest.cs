// Stand-in for the BestHTTP client library's request: a GET sent over System.Net.Http on a background task, every callback run on the main loop.
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using BestHTTP.Authentication;
using UnityEngine;

namespace BestHTTP
{
    public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);
    public delegate void OnDownloadProgressDelegate(HTTPRequest originalRequest, long downloaded, long downloadLength);

    public class HTTPRequest : IDisposable
    {
        // Non-readonly: tests reset statics by reflection, which also drops callbacks of earlier requests.
        static HttpClient client;
        static object generation = new object();

        public Uri Uri { get; private set; }
        public OnRequestFinishedDelegate Callback { get; set; }
        public Credentials Credentials { get; set; }
        public bool UseStreaming { get; set; }
        public int StreamFragmentSize { get; set; }
        public bool DisableCache { get; set; }
        /// <summary>Called on the main loop with the bytes received so far and the length (0 when unknown).</summary>
        public OnDownloadProgressDelegate OnProgress;

        readonly object sync = new object();
        CancellationTokenSource cancel;
        bool disposed;
        bool progressQueued;
        long progressDownloaded;
        long progressLength;

        public HTTPRequest(Uri uri, OnRequestFinishedDelegate callback)
        {
            Uri = uri;
            Callback = callback;
            StreamFragmentSize = 4 * 1024;
        }

        static HttpClient Client
        {
            get
            {
                if (client == null)
                    client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = true });
                return client;
            }
        }

        public HTTPRequest Send()
        {
            cancel = new CancellationTokenSource();
            object gen = generation;
            CancellationToken token = cancel.Token;
            Task.Run(() => Run(gen, token));
            return this;
        }

        /// <summary>Stops a transfer still running; no callback comes after it.</summary>
        public void Dispose()
        {
            disposed = true;
            if (cancel != null)
                cancel.Cancel();
        }

        async Task Run(object gen, CancellationToken token)
        {
            HTTPResponse response = null;
            try
            {
                // Every request goes out as a GET in this stub, while BestHTTP's request also has
                // a method type, such as POST or PUT, and can upload a body.
                HttpRequestMessage message = new HttpRequestMessage(HttpMethod.Get, Uri);
                // In BestHTTP, DisableCache keeps its local response cache from being used. This
                // stub has no such cache and sends a no-cache header to the server instead.
                if (DisableCache)
                    message.Headers.CacheControl = new CacheControlHeaderValue { NoCache = true };
                // The stub always sends Basic authorization with the first request. BestHTTP's
                // credentials also carry an authentication type and can answer a Digest challenge.
                if (Credentials != null && (!string.IsNullOrEmpty(Credentials.UserName) || !string.IsNullOrEmpty(Credentials.Password)))
                {
                    string pair = Credentials.UserName + ":" + Credentials.Password;
                    message.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(pair)));
                }
                using (HttpResponseMessage reply = await Client.SendAsync(message, HttpCompletionOption.ResponseHeadersRead, token))
                using (Stream body = await reply.Content.ReadAsStreamAsync(token))
                {
                    response = new HTTPResponse();
                    response.StatusCode = (int)reply.StatusCode;
                    long length = reply.Content.Headers.ContentLength ?? 0;
                    if (UseStreaming && response.IsSuccess)
                        await ReadStreamed(gen, token, response, body, length);
                    else
                        await ReadWhole(gen, token, response, body, length);
                }
            }
            catch (Exception e)
            {
                if (token.IsCancellationRequested)
                    return;
                // As in BestHTTP, a failure reaches the callback as a null response, but this stub
                // keeps no request state or exception for the callback to read.
                string error = e.GetType().Name + ": " + e.Message;
                Post(gen, () =>
                {
                    Debug.LogWarning("HTTPRequest " + Uri + " failed: " + error);
                    Finish(null);
                });
            }
        }

        async Task ReadWhole(object gen, CancellationToken token, HTTPResponse response, Stream body, long length)
        {
            MemoryStream all = new MemoryStream();
            byte[] buffer = new byte[64 * 1024];
            int read;
            while ((read = await body.ReadAsync(buffer, 0, buffer.Length, token)) > 0)
            {
                all.Write(buffer, 0, read);
                Progress(gen, all.Length, length);
            }
            response.Data = all.ToArray();
            response.IsStreamingFinished = true;
            Post(gen, () => Finish(response));
        }

        // The body in fragments of StreamFragmentSize; one callback per batch that reached the main loop.
        async Task ReadStreamed(object gen, CancellationToken token, HTTPResponse response, Stream body, long length)
        {
            int size = Math.Max(1, StreamFragmentSize);
            long downloaded = 0;
            while (true)
            {
                byte[] fragment = new byte[size];
                int filled = 0;
                int read;
                while (filled < size && (read = await body.ReadAsync(fragment, filled, size - filled, token)) > 0)
                    filled += read;
                if (filled == 0)
                    break;
                if (filled < size)
                    Array.Resize(ref fragment, filled);
                response.AddFragment(fragment);
                downloaded += filled;
                Progress(gen, downloaded, length);
                QueueDelivery(gen, response);
                if (filled < size)
                    break;
            }
            lock (response.sync)
                response.streamDone = true;
            QueueDelivery(gen, response);
        }

        void QueueDelivery(object gen, HTTPResponse response)
        {
            lock (response.sync)
            {
                if (response.deliverQueued)
                    return;
                response.deliverQueued = true;
            }
            Post(gen, () =>
            {
                lock (response.sync)
                {
                    response.deliverQueued = false;
                    if (response.finalDelivered)
                        return;
                    response.IsStreamingFinished = response.streamDone;
                    response.finalDelivered = response.streamDone;
                }
                Finish(response);
            });
        }

        void Progress(object gen, long downloaded, long length)
        {
            lock (sync)
            {
                progressDownloaded = downloaded;
                progressLength = length;
                if (progressQueued)
                    return;
                progressQueued = true;
            }
            Post(gen, () =>
            {
                long d, l;
                lock (sync)
                {
                    progressQueued = false;
                    d = progressDownloaded;
                    l = progressLength;
                }
                if (OnProgress != null)
                    OnProgress(this, d, l);
            });
        }

        void Finish(HTTPResponse response)
        {
            if (Callback != null)
                Callback(this, response);
        }

        // Runs the action on the main loop unless the request was disposed or the statics were reset since Send.
        void Post(object gen, Action action)
        {
            EngineHost.RunOnMainThread(() =>
            {
                if (disposed || gen != generation)
                    return;
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Debug.LogError("HTTPRequest callback for " + Uri + " threw " + e);
                }
            });
        }
    }
}
