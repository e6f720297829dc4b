// Stand-in for Microsoft.Owin.Hosting and Microsoft.Owin.Host.HttpListener, which NuGet does not serve here.
// Listens with System.Net.HttpListener and hands each request to the handler chain that the startup built.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Owin;

namespace Microsoft.Owin.Hosting
{
    public class StartOptions
    {
        public StartOptions(string url)
        {
            Urls.Add(url);
        }

        public IList<string> Urls { get; } = new List<string>();
    }

    public static class WebApp
    {
        public static IDisposable Start(StartOptions options, Action<IAppBuilder> startup)
        {
            var app = new AppBuilder();
            startup(app);
            return new ListenerServer(app.Build(), options.Urls);
        }
    }

    internal class AppBuilder : IAppBuilder
    {
        private readonly List<DelegatingHandler> _handlers = new List<DelegatingHandler>();

        public IAppBuilder Use(DelegatingHandler handler)
        {
            _handlers.Add(handler);
            return this;
        }

        public HttpMessageHandler Build()
        {
            for (int i = 0; i < _handlers.Count - 1; i++)
            {
                _handlers[i].InnerHandler = _handlers[i + 1];
            }

            return _handlers[0];
        }
    }

    internal class ListenerServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly HttpMessageInvoker _invoker;
        private int _pending;

        public ListenerServer(HttpMessageHandler handler, IEnumerable<string> urls)
        {
            _invoker = new HttpMessageInvoker(handler);
            foreach (string url in urls)
            {
                _listener.Prefixes.Add(url);
            }

            _listener.Start();
            Task.Run(Listen);
        }

        private async Task Listen()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception) when (!_listener.IsListening)
                {
                    return;
                }

                Interlocked.Increment(ref _pending);
                _ = Serve(context);
            }
        }

        private async Task Serve(HttpListenerContext context)
        {
            try
            {
                var request = new HttpRequestMessage(new HttpMethod(context.Request.HttpMethod), context.Request.Url)
                {
                    Content = new StreamContent(context.Request.InputStream)
                };
                foreach (string name in context.Request.Headers)
                {
                    string value = context.Request.Headers[name];
                    if (!request.Headers.TryAddWithoutValidation(name, value))
                    {
                        request.Content.Headers.TryAddWithoutValidation(name, value);
                    }
                }

                using (HttpResponseMessage response = await _invoker.SendAsync(request, CancellationToken.None))
                {
                    byte[] body = response.Content == null ? new byte[0] : await response.Content.ReadAsByteArrayAsync();
                    var headers = response.Content == null ? response.Headers : response.Headers.Concat(response.Content.Headers);
                    context.Response.StatusCode = (int)response.StatusCode;
                    foreach (var header in headers.Where(h => h.Key != "Content-Length"))
                    {
                        context.Response.Headers.Add(header.Key, string.Join(", ", header.Value));
                    }

                    context.Response.ContentLength64 = body.Length;
                    await context.Response.OutputStream.WriteAsync(body, 0, body.Length);
                }
            }
            finally
            {
                context.Response.Close();
                Interlocked.Decrement(ref _pending);
            }
        }

        // Stops listening once the answers in progress are written, such as the one to the request that closes the program.
        public void Dispose()
        {
            SpinWait.SpinUntil(() => Volatile.Read(ref _pending) == 0, TimeSpan.FromSeconds(5));
            _listener.Close();
            _invoker.Dispose();
        }
    }
}
