using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Elretra.Tests.Wcf;
using Xunit;

namespace Elretra.Tests.Cloud
{
    /// <summary> A request as the loopback server received it; Path is the raw path and query. </summary>
    public class LoopbackRequest
    {
        public string Method { get; set; }

        public string Path { get; set; }

        public NameValueCollection Query { get; set; }

        public NameValueCollection Headers { get; set; }

        public string Body { get; set; }
    }

    /// <summary>
    /// An HTTP server on a free port of 127.0.0.1 that stands for a cloud service: the handler sets
    /// the status and headers and returns the body. It keeps every request it received.
    /// </summary>
    public sealed class LoopbackServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly Func<LoopbackRequest, HttpListenerResponse, string> _handler;

        public LoopbackServer(Func<LoopbackRequest, HttpListenerResponse, string> handler)
        {
            _handler = handler;
            Url = $"http://127.0.0.1:{LlServiceHostTests.FreePort()}/";
            _listener.Prefixes.Add(Url);
            _listener.Start();
            Task.Run(ServeAsync);
        }

        public string Url { get; }

        public ConcurrentQueue<LoopbackRequest> Requests { get; } = new ConcurrentQueue<LoopbackRequest>();

        private async Task ServeAsync()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                var request = new LoopbackRequest
                {
                    Method = context.Request.HttpMethod,
                    Path = context.Request.RawUrl,
                    Query = context.Request.QueryString,
                    Headers = context.Request.Headers,
                    Body = new StreamReader(context.Request.InputStream).ReadToEnd()
                };
                Requests.Enqueue(request);
                string body;
                try
                {
                    body = _handler(request, context.Response) ?? string.Empty;
                }
                catch (Exception e)
                {
                    context.Response.StatusCode = 500;
                    body = e.ToString();
                }
                var bytes = Encoding.UTF8.GetBytes(body);
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }

    /// <summary>
    /// Sets environment variables (the SDKs' own endpoint settings) for one test and restores them.
    /// The process shares them, so every test that sets them is in this one collection.
    /// </summary>
    public sealed class EnvironmentScope : IDisposable
    {
        public const string Collection = "Cloud environment";

        private readonly Dictionary<string, string> _saved = new Dictionary<string, string>();

        public EnvironmentScope(params string[] namesAndValues)
        {
            for (var i = 0; i < namesAndValues.Length; i += 2)
            {
                _saved[namesAndValues[i]] = Environment.GetEnvironmentVariable(namesAndValues[i]);
                Environment.SetEnvironmentVariable(namesAndValues[i], namesAndValues[i + 1]);
            }
        }

        public void Dispose()
        {
            foreach (var saved in _saved)
            {
                Environment.SetEnvironmentVariable(saved.Key, saved.Value);
            }
        }
    }

    [CollectionDefinition(EnvironmentScope.Collection)]
    public class CloudEnvironmentCollection
    {
    }
}
