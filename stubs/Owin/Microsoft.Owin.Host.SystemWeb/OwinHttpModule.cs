// Stand-in for Microsoft.Owin.Host.SystemWeb (not served for this platform): runs the OWIN pipeline of the
// owin:AppStartup class inside System.Web, with the real Microsoft.Owin AppBuilder.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Owin;

namespace Microsoft.Owin.Host.SystemWeb
{
    /// <summary>HTTP module that hands each request to the OWIN pipeline first.</summary>
    public class OwinHttpModule : IHttpModule
    {
        private static readonly object SyncObject = new object();
        private static Func<IDictionary<string, object>, Task> _app;

        /// <summary>Subscribes to the application's requests.</summary>
        public void Init(HttpApplication context)
        {
            context.PostAuthorizeRequest += (sender, e) => OnRequest(((HttpApplication)sender).Context);
        }

        /// <summary>Nothing to release.</summary>
        public void Dispose()
        {
        }

        private static Func<IDictionary<string, object>, Task> GetApp()
        {
            lock (SyncObject)
            {
                if (_app == null)
                {
                    var builder = (IAppBuilder)Activator.CreateInstance(Type.GetType("Microsoft.Owin.Builder.AppBuilder, Microsoft.Owin", true));
                    builder.Properties["owin.Version"] = "1.0";
                    builder.Properties["host.AppName"] = HttpRuntime.AppDomainAppVirtualPath;
                    // This stub takes the startup class only from the owin:AppStartup setting; the
                    // Microsoft host can also find it through the OwinStartup attribute or a
                    // Startup class by naming convention.
                    var startupType = Type.GetType(ConfigurationManager.AppSettings["owin:AppStartup"], true);
                    startupType.GetMethod("Configuration").Invoke(Activator.CreateInstance(startupType), new object[] { builder });
                    _app = (Func<IDictionary<string, object>, Task>)builder.Build(typeof(Func<IDictionary<string, object>, Task>));
                }
                return _app;
            }
        }

        private static void OnRequest(HttpContext context)
        {
            var request = context.Request;
            var requestHeaders = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);
            foreach (string name in request.Headers)
                requestHeaders[name] = request.Headers.GetValues(name);
            var pathBase = request.ApplicationPath.TrimEnd('/');
            var body = new ResponseStream(context.Response);
            // owin.CallCancelled is always CancellationToken.None in this stub, unlike the
            // Microsoft host, which supplies a token cancelled when the client disconnects.
            var env = new Dictionary<string, object>(StringComparer.Ordinal)
            {
                { "owin.Version", "1.0" },
                { "owin.CallCancelled", CancellationToken.None },
                { "owin.RequestMethod", request.HttpMethod },
                { "owin.RequestScheme", request.Url.Scheme },
                { "owin.RequestPathBase", pathBase },
                { "owin.RequestPath", request.Path.Substring(pathBase.Length) },
                { "owin.RequestQueryString", request.Url.Query.TrimStart('?') },
                { "owin.RequestProtocol", request.ServerVariables["SERVER_PROTOCOL"] ?? "HTTP/1.1" },
                { "owin.RequestHeaders", requestHeaders },
                { "owin.RequestBody", request.InputStream },
                { "owin.ResponseHeaders", body.Headers },
                { "owin.ResponseBody", body },
                { "owin.ResponseStatusCode", 200 },
                { "server.IsLocal", request.IsLocal },
                { "server.RemoteIpAddress", request.UserHostAddress }
            };
            body.Environment = env;

            // a pool thread runs the pipeline, so no continuation needs the request's synchronization context
            var app = GetApp();
            // The request thread blocks until the whole pipeline finishes; the Microsoft host runs
            // the pipeline as an asynchronous stage instead.
            Task.Run(() => app(env)).Wait();

            if (!body.Started && (int)env["owin.ResponseStatusCode"] == 404)
                return; // not an OWIN path: MVC answers
            body.Start();
            context.ApplicationInstance.CompleteRequest();
        }

        /// <summary>Response body that sends status and headers on the first write and writes through.</summary>
        private class ResponseStream : Stream
        {
            private readonly HttpResponse _response;

            public ResponseStream(HttpResponse response)
            {
                _response = response;
                Headers = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);
            }

            public Dictionary<string, string[]> Headers { get; private set; }
            public IDictionary<string, object> Environment { get; set; }
            public bool Started { get; private set; }

            public void Start()
            {
                if (Started)
                    return;
                Started = true;
                _response.BufferOutput = false;
                _response.StatusCode = (int)Environment["owin.ResponseStatusCode"];
                foreach (var header in Headers)
                {
                    if (header.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
                        _response.ContentType = header.Value[0];
                    else if (!header.Key.Equals("Content-Length", StringComparison.OrdinalIgnoreCase))
                        foreach (var value in header.Value)
                            _response.AppendHeader(header.Key, value);
                }
            }

            public override void Write(byte[] buffer, int offset, int count)
            {
                Start();
                _response.OutputStream.Write(buffer, offset, count);
                _response.Flush();
            }

            public override void Flush()
            {
                Start();
                _response.Flush();
            }

            public override bool CanRead { get { return false; } }
            public override bool CanSeek { get { return false; } }
            public override bool CanWrite { get { return true; } }
            public override long Length { get { throw new NotSupportedException(); } }
            public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
            public override int Read(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }
            public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
            public override void SetLength(long value) { throw new NotSupportedException(); }
        }
    }
}
