// Stand-in for the OWIN interfaces (Owin, Microsoft.Owin), written from what the REST configuration API
// service calls: an application builder that chains middleware and a context over HttpListener.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Owin;

namespace Owin
{
    public interface IAppBuilder
    {
        IDictionary<string, object> Properties { get; }

        /// <summary>Adds a middleware: an <see cref="OwinMiddleware" /> type, made with the next one and <paramref name="args" />.</summary>
        IAppBuilder Use(object middleware, params object[] args);
    }

    public static class AppBuilderUseExtensions
    {
        public static IAppBuilder Use<T>(this IAppBuilder app, params object[] args) => app.Use(typeof(T), args);
    }

    internal sealed class AppBuilder : IAppBuilder
    {
        private readonly List<(Type Type, object[] Args)> middlewares = new List<(Type, object[])>();

        public IDictionary<string, object> Properties { get; } = new Dictionary<string, object>();

        public IAppBuilder Use(object middleware, params object[] args)
        {
            var type = middleware as Type;
            // Only OwinMiddleware subclasses are accepted here. Katana's AppBuilder also takes
            // delegates, instances and other middleware shapes, which this stub rejects with
            // NotSupportedException.
            if (type == null || !typeof(OwinMiddleware).IsAssignableFrom(type))
                throw new NotSupportedException($"Middleware '{middleware}' is not an OwinMiddleware type");
            middlewares.Add((type, args ?? new object[0]));
            return this;
        }

        /// <summary>Builds the chain from the last middleware back; the end answers 404.</summary>
        public OwinMiddleware Build()
        {
            OwinMiddleware next = new NotFoundMiddleware();
            for (var i = middlewares.Count - 1; i >= 0; i--)
                next = (OwinMiddleware)Activator.CreateInstance(middlewares[i].Type, new object[] { next }.Concat(middlewares[i].Args).ToArray());
            return next;
        }

        private sealed class NotFoundMiddleware : OwinMiddleware
        {
            public NotFoundMiddleware() : base(null)
            {
            }

            public override Task Invoke(IOwinContext context)
            {
                context.Response.StatusCode = 404;
                return Task.CompletedTask;
            }
        }
    }
}

namespace Microsoft.Owin
{
    public abstract class OwinMiddleware
    {
        protected OwinMiddleware(OwinMiddleware next)
        {
            Next = next;
        }

        protected OwinMiddleware Next { get; set; }

        public abstract Task Invoke(IOwinContext context);
    }

    public interface IOwinContext
    {
        IOwinRequest Request { get; }

        IOwinResponse Response { get; }

        IDictionary<string, object> Environment { get; }

        T Get<T>(string key);

        IOwinContext Set<T>(string key, T value);
    }

    public interface IOwinRequest
    {
        IHeaderDictionary Headers { get; }

        string Method { get; }

        Uri Uri { get; }

        string RemoteIpAddress { get; }

        IPrincipal User { get; set; }

        Stream Body { get; }
    }

    public interface IOwinResponse
    {
        int StatusCode { get; set; }

        string ContentType { get; set; }

        IHeaderDictionary Headers { get; }

        Stream Body { get; }

        void Write(string text);
    }

    public interface IHeaderDictionary : IDictionary<string, string[]>
    {
        /// <summary>The values joined with commas, or null.</summary>
        new string this[string key] { get; set; }

        string Get(string key);

        void AppendValues(string key, params string[] values);
    }

    public sealed class HeaderDictionary : Dictionary<string, string[]>, IHeaderDictionary
    {
        public HeaderDictionary() : base(StringComparer.OrdinalIgnoreCase)
        {
        }

        public new string this[string key]
        {
            get => Get(key);
            // Setting null here stores a one-element array holding null. Katana's HeaderDictionary
            // removes the header when the value is null or white space.
            set => base[key] = new[] { value };
        }

        public string Get(string key) => TryGetValue(key, out var values) ? string.Join(",", values) : null;

        public void AppendValues(string key, params string[] values)
            => base[key] = TryGetValue(key, out var existing) ? existing.Concat(values).ToArray() : values;
    }

    /// <summary>The environment of one request; the response is buffered until the pipeline has run.</summary>
    public sealed class OwinContext : IOwinContext
    {
        public OwinContext(string method, Uri uri, string remoteIpAddress, IHeaderDictionary requestHeaders, Stream requestBody)
        {
            Environment["owin.RequestBody"] = requestBody;
            Request = new OwinRequest(this, method, uri, remoteIpAddress, requestHeaders);
            Response = new OwinResponse();
        }

        public IOwinRequest Request { get; }

        public IOwinResponse Response { get; }

        /// <summary>
        /// Only owin.RequestBody is put into this dictionary. In Katana the environment also holds
        /// the request and response keys that the other properties read from.
        /// </summary>
        public IDictionary<string, object> Environment { get; } = new Dictionary<string, object>();

        public T Get<T>(string key) => Environment.TryGetValue(key, out var value) ? (T)value : default;

        public IOwinContext Set<T>(string key, T value)
        {
            Environment[key] = value;
            return this;
        }

        private sealed class OwinRequest : IOwinRequest
        {
            private readonly OwinContext context;

            public OwinRequest(OwinContext context, string method, Uri uri, string remoteIpAddress, IHeaderDictionary headers)
            {
                this.context = context;
                Method = method;
                Uri = uri;
                RemoteIpAddress = remoteIpAddress;
                Headers = headers;
            }

            public IHeaderDictionary Headers { get; }

            public string Method { get; }

            public Uri Uri { get; }

            public string RemoteIpAddress { get; }

            public IPrincipal User { get; set; }

            public Stream Body => context.Get<Stream>("owin.RequestBody");
        }

        private sealed class OwinResponse : IOwinResponse
        {
            public int StatusCode { get; set; } = 200;

            public string ContentType { get; set; }

            public IHeaderDictionary Headers { get; } = new HeaderDictionary();

            /// <summary>
            /// Writes collect in this MemoryStream. In Katana, Body is the host's output stream.
            /// </summary>
            public Stream Body { get; } = new MemoryStream();

            public void Write(string text)
            {
                var bytes = Encoding.UTF8.GetBytes(text);
                Body.Write(bytes, 0, bytes.Length);
            }
        }
    }
}
