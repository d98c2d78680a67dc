// Stand-in for BestHTTP (an Asset Store plug-in, not served): requests are carried out for real by
// System.Net.Http, one at a time in the order they were sent, and each callback runs on the main
// thread during a later frame of Application.RunFrame.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace BestHTTP
{
    public enum HTTPMethods { Get, Post }

    public enum HTTPRequestStates { Initial, Finished, Error, Aborted, ConnectionTimedOut, TimedOut }

    public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);

    public class HTTPResponse
    {
        public byte[] Data { get; internal set; }
        public string DataAsText => Encoding.UTF8.GetString(Data);
    }

    public class HTTPRequest
    {
        static Task queue = Task.CompletedTask;
        readonly Uri uri;
        readonly HTTPMethods method;
        readonly OnRequestFinishedDelegate callback;
        readonly Dictionary<string, string> headers = new Dictionary<string, string>();
        readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

        public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(60);
        public TimeSpan ConnectTimeout { get; set; } = TimeSpan.FromSeconds(20);
        /// <summary>
        /// DisableCache is stored but never read, and no response is cached here; in BestHTTP it
        /// keeps the request from using the plug-in's response cache.
        /// </summary>
        public bool DisableCache { get; set; }
        public byte[] RawData { get; set; }
        public HTTPRequestStates State { get; private set; }
        public Exception Exception { get; private set; }

        public HTTPRequest(Uri uri, OnRequestFinishedDelegate callback) : this(uri, HTTPMethods.Get, callback) { }

        public HTTPRequest(Uri uri, HTTPMethods method, OnRequestFinishedDelegate callback)
        {
            this.uri = uri;
            this.method = method;
            this.callback = callback;
        }

        public void SetHeader(string name, string value) => headers[name] = value;

        public void AddField(string name, string value) => fields.Add(new KeyValuePair<string, string>(name, value));

        public void Send() => queue = queue.ContinueWith(_ => CarryOut()).Unwrap();

        async Task CarryOut()
        {
            HTTPResponse response = null;
            using var timeout = new CancellationTokenSource(Timeout);
            using var client = new HttpClient(new SocketsHttpHandler { ConnectTimeout = ConnectTimeout }) { Timeout = System.Threading.Timeout.InfiniteTimeSpan };
            var message = new HttpRequestMessage(method == HTTPMethods.Post ? HttpMethod.Post : HttpMethod.Get, uri);
            if (fields.Count > 0) message.Content = new FormUrlEncodedContent(fields);
            else if (RawData != null) message.Content = new ByteArrayContent(RawData);
            foreach (var header in headers)
                if (!message.Headers.TryAddWithoutValidation(header.Key, header.Value) && fields.Count == 0)
                    message.Content?.Headers.TryAddWithoutValidation(header.Key, header.Value);
            try
            {
                var answer = await client.SendAsync(message, timeout.Token);
                response = new HTTPResponse { Data = await answer.Content.ReadAsByteArrayAsync(timeout.Token) };
                State = HTTPRequestStates.Finished;
            }
            catch (Exception e)
            {
                Exception = e;
                State = timeout.IsCancellationRequested ? HTTPRequestStates.TimedOut
                    : e is OperationCanceledException ? HTTPRequestStates.ConnectionTimedOut : HTTPRequestStates.Error;
            }
            Application.Enqueue(() => callback(this, response));
        }
    }
}
