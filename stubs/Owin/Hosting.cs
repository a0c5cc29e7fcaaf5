// Stand-in for Microsoft.Owin.Hosting, Microsoft.Owin.Host.HttpListener and Microsoft.AspNet.WebApi.Owin,
// written from what the REST configuration API service calls: WebApp.Start runs the startup class's
// Configuration(IAppBuilder) and serves the built pipeline on System.Net.HttpListener; UseWebApi runs
// Web API's HttpServer as the last middleware.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Hosting;
using System.Web.Http.Routing;
using Microsoft.Owin;
using Microsoft.Owin.Host.HttpListener;

namespace Microsoft.Owin.Hosting
{
    public class StartOptions
    {
        public IList<string> Urls { get; } = new List<string>();

        public int? Port { get; set; }
    }

    public static class WebApp
    {
        public static IDisposable Start<TStartup>(StartOptions options)
        {
            var listener = new OwinHttpListener();
            var app = new global::Owin.AppBuilder();
            app.Properties[typeof(OwinHttpListener).FullName] = listener;
            app.Properties["host.OnAppDisposing"] = listener.AppDisposing;
            var startup = Activator.CreateInstance(typeof(TStartup), nonPublic: true);
            typeof(TStartup).GetMethod("Configuration", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Invoke(startup, new object[] { app });
            var urls = options.Urls.Count > 0 ? options.Urls : new List<string> { $"http://+:{options.Port ?? 80}" };
            listener.Start(urls.Select(url => url.EndsWith("/") ? url : url + "/"), app.Build());
            return listener;
        }
    }
}

namespace Microsoft.Owin.Host.HttpListener
{
    public sealed class OwinHttpListener : IDisposable
    {
        private readonly System.Net.HttpListener listener = new System.Net.HttpListener();
        private int maxAccepts = 5;
        private SemaphoreSlim requests = new SemaphoreSlim(1000);
        private readonly CancellationTokenSource appDisposing = new CancellationTokenSource();
        private OwinMiddleware pipeline;

        /// <summary>Cancelled when the host stops, so the application can release what it holds.</summary>
        internal CancellationToken AppDisposing => appDisposing.Token;

        /// <summary>How many requests are accepted at a time, and how many are processed at a time.</summary>
        public void SetRequestProcessingLimits(int maxAccepts, int maxRequests)
        {
            this.maxAccepts = Math.Max(1, maxAccepts);
            requests = new SemaphoreSlim(Math.Max(1, maxRequests));
        }

        internal void Start(IEnumerable<string> prefixes, OwinMiddleware app)
        {
            pipeline = app;
            foreach (var prefix in prefixes)
                listener.Prefixes.Add(prefix);
            listener.Start();
            for (var i = 0; i < maxAccepts; i++)
                Task.Run(AcceptLoopAsync);
        }

        private async Task AcceptLoopAsync()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    await requests.WaitAsync().ConfigureAwait(false);
                    context = await listener.GetContextAsync().ConfigureAwait(false);
                }
                catch (Exception) when (!listener.IsListening)
                {
                    return;
                }
                catch (HttpListenerException)
                {
                    requests.Release();
                    continue;
                }

                _ = ProcessAsync(context).ContinueWith(_ => requests.Release());
            }
        }

        private async Task ProcessAsync(HttpListenerContext listenerContext)
        {
            var request = listenerContext.Request;
            var response = listenerContext.Response;
            try
            {
                var headers = new HeaderDictionary();
                foreach (string name in request.Headers.AllKeys)
                    headers[name] = request.Headers[name];
                var context = new OwinContext(request.HttpMethod, request.Url, request.RemoteEndPoint?.Address.ToString(), headers, request.InputStream);
                try
                {
                    await pipeline.Invoke(context).ConfigureAwait(false);
                }
                catch (Exception)
                {
                    context = new OwinContext(request.HttpMethod, request.Url, null, headers, Stream.Null);
                    context.Response.StatusCode = 500;
                }

                response.StatusCode = context.Response.StatusCode;
                foreach (var header in context.Response.Headers)
                {
                    if (header.Key.Equals("Content-Length", StringComparison.OrdinalIgnoreCase))
                        continue;
                    foreach (var value in header.Value)
                        response.Headers.Add(header.Key, value);
                }

                if (context.Response.ContentType != null)
                    response.ContentType = context.Response.ContentType;
                var body = ((MemoryStream)context.Response.Body).ToArray();
                response.ContentLength64 = body.Length;
                await response.OutputStream.WriteAsync(body, 0, body.Length).ConfigureAwait(false);
            }
            finally
            {
                response.Close();
            }
        }

        public void Dispose()
        {
            if (listener.IsListening)
                listener.Stop();
            listener.Close();
            appDisposing.Cancel();
        }
    }
}

namespace Owin
{
    public static class WebApiAppBuilderExtensions
    {
        public static IAppBuilder UseWebApi(this IAppBuilder app, HttpConfiguration configuration)
        {
            var server = new HttpServer(configuration);
            if (app.Properties.TryGetValue("host.OnAppDisposing", out var disposing) && disposing is CancellationToken token)
            {
                // The host owns the configuration from here on; disposing it disposes its services.
                token.Register(() =>
                {
                    server.Dispose();
                    configuration.Dispose();
                });
            }
            return app.Use(typeof(WebApiMiddleware), server);
        }

        /// <summary>Turns the OWIN request into an HttpRequestMessage for Web API and copies its answer back.</summary>
        private sealed class WebApiMiddleware : OwinMiddleware
        {
            private readonly HttpMessageInvoker invoker;
            private readonly HttpConfiguration configuration;

            public WebApiMiddleware(OwinMiddleware next, HttpServer server)
                : base(next)
            {
                invoker = new HttpMessageInvoker(server, disposeHandler: false);
                configuration = server.Configuration;
            }

            public override async Task Invoke(IOwinContext context)
            {
                var owinRequest = context.Request;
                var request = new HttpRequestMessage(new HttpMethod(owinRequest.Method), owinRequest.Uri);
                // The body is the stream the earlier middlewares may have wrapped.
                request.Content = new StreamContent(owinRequest.Body ?? Stream.Null);
                foreach (var header in owinRequest.Headers)
                {
                    if (!request.Headers.TryAddWithoutValidation(header.Key, header.Value))
                        request.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }

                // In this stub, error detail is never included and the virtual path root is always
                // "/". Web API's own OWIN adapter instead derives IncludeErrorDetail from the
                // configuration's IncludeErrorDetailPolicy, which under the default policy means
                // local requests only, and takes the virtual path root from the request's path
                // base.
                request.SetRequestContext(new HttpRequestContext
                {
                    Principal = owinRequest.User,
                    Configuration = configuration,
                    VirtualPathRoot = "/",
                    Url = new UrlHelper(request),
                    IsLocal = owinRequest.RemoteIpAddress == "127.0.0.1" || owinRequest.RemoteIpAddress == "::1",
                    IncludeErrorDetail = false
                });

                using (var response = await invoker.SendAsync(request, CancellationToken.None).ConfigureAwait(false))
                {
                    var owinResponse = context.Response;
                    owinResponse.StatusCode = (int)response.StatusCode;
                    foreach (var header in response.Headers)
                        owinResponse.Headers.AppendValues(header.Key, header.Value.ToArray());
                    if (response.Content != null)
                    {
                        var body = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                        foreach (var header in response.Content.Headers.Where(h => h.Key != "Content-Type" && h.Key != "Content-Length"))
                            owinResponse.Headers.AppendValues(header.Key, header.Value.ToArray());
                        owinResponse.ContentType = response.Content.Headers.ContentType?.ToString();
                        await owinResponse.Body.WriteAsync(body, 0, body.Length).ConfigureAwait(false);
                    }
                }
            }
        }
    }
}
