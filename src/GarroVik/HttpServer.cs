/*
 * Serves a small GET-only HTTP API under a configurable listener prefix. The root path returns a
 * JSON version object, two jstestdriver paths return a text hint or stream a jar file, and
 * anything else gets a 404 text reply. Start opens the listener and runs MainLoopAsync as a
 * long-running task. That loop takes requests one at a time, routes them by path through
 * ProcessContextAsync, and closes each response afterward. Dispose cancels the loop, stops the
 * listener and releases both.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Net;
using System.IO;

using Newtonsoft.Json.Linq;

using System.Linq;
using System.Text;

using System.Text.RegularExpressions;

namespace GarroVik
{
    public class HttpServer : IDisposable
    {
        private readonly HttpListener listener_;
        private readonly CancellationTokenSource mainLoopTS_;
        /// <summary>
        /// Lowercased path part of the prefix, used to strip that prefix from request URLs before
        /// routing.
        /// </summary>
        private readonly string uriPath_;

        private Task mainLoopTask_;

        public HttpServer(string listenerUriPrefix)
        {
            mainLoopTS_ = new CancellationTokenSource();
            this.uriPath_ = GetUriPath(listenerUriPrefix);

            this.listener_ = new HttpListener();
            this.listener_.Prefixes.Add(listenerUriPrefix);
        }

        private static string GetUriPath(string uriPrefix)
        {
            var prefix = Regex.Match(uriPrefix, "https?://.+?(/.*)$");
            if (prefix.Success)
                return prefix.Groups[1].Value.ToLowerInvariant();
            else
                return String.Empty;
        }


        public void Start()
        {
            this.listener_.Start();
            // LongRunning asks the scheduler for a dedicated thread, since the loop lasts as long
            // as the server does.
            this.mainLoopTask_ = Task.Factory.StartNew(
                MainLoopAsync,
                TaskCreationOptions.LongRunning);
        }

        private async Task MainLoopAsync()
        {
            // Cancellation is checked only between requests; a pending GetContextAsync ends when
            // TerminateMainLoop stops the listener.
            while (this.mainLoopTS_.IsCancellationRequested == false)
            {
                try
                {
                    var context = await this.listener_.GetContextAsync();
                    try
                    {
                        await ProcessContextAsync(context)
                            .ConfigureAwait(false);
                        // Handlers write the body but do not close the response; closing it here
                        // finishes the reply for the client.
                        context.Response.Close();
                    }
                    catch (Exception ex)
                    {
                        // Any handler failure, such as a missing jar file, becomes a 500 reply,
                        // and the loop goes on to the next request.
                        context.Response.StatusCode = 500;
                        context.Response.StatusDescription = "Internal Server Error";
                        context.Response.Close();
                        Console.WriteLine("接收服务异常：{0}", ex);
                    }
                }
                catch (ObjectDisposedException ex)
                {
                    // Once the listener has been stopped and disposed, the loop exits; any other
                    // disposal error is logged and the loop tries again.
                    if (ex.ObjectName == this.listener_.GetType().FullName &&
                        this.listener_.IsListening == false)
                        break;
                    Console.WriteLine("接收服务异常：{0}", ex);
                }
                catch (Exception ex)
                {
                    // An HttpListenerException with error code 995 is dropped without logging;
                    // other failures are printed and the loop goes on.
                    if (((ex as HttpListenerException)?.ErrorCode ?? 0) != 995)
                        Console.WriteLine("接收服务异常：{0}", ex);
                }
            }
        }

        private Task ProcessContextAsync(HttpListenerContext context)
        {
            var request = context.Request;
            if (request.HttpMethod.ToUpperInvariant() != "GET")
                return NotFoundHandlerAsync(context);

            // Removes the prefix path but keeps its trailing slash: with uriPath_ "/api/" (length
            // 5), RawUrl "/api/jstestdriver" becomes "/jstestdriver". RawUrl keeps the query
            // string, so "/?x=1" does not match "/" and gets a 404.
            var suffixUri = request.RawUrl.Substring(this.uriPath_.Length - 1).ToLowerInvariant();

            switch (suffixUri)
            {
                case "/":
                    JObject rootJson = new JObject();
                    rootJson.Add("version", 1);
                    return OkWriteTextAsync(context,
                        rootJson.ToString(Newtonsoft.Json.Formatting.None),
                        "application/json");
                case "/jstestdriver/home":
                    return JSTestDriverHomeHandlerAsync(context);
                case "/jstestdriver":
                    return JSTestDriverHomeHandler2Async(context);
                default:
                    return NotFoundHandlerAsync(context);
            }
        }

        private static Task JSTestDriverHomeHandlerAsync(HttpListenerContext context)
        {
            return OkWriteTextAsync(context,
                "Copy/paste this URL in your browser to capture a browser: ",
                 "text/plain; charset=utf-8");
        }

        private static async Task JSTestDriverHomeHandler2Async(HttpListenerContext context)
        {
            // Sets its own headers and adds no CORS or no-cache headers; the jar path is resolved
            // against the process working directory.
            context.Response.ContentType = "application/octet-stream";
            context.Response.StatusCode = 200;
            context.Response.StatusDescription = "OK";
            using (FileStream fs = File.Open("JSTestDriver.jar",
               FileMode.Open))
            {
                await fs.CopyToAsync(context.Response.OutputStream);
            }
        }


        private static Task NotFoundHandlerAsync(HttpListenerContext context)
        {
            return OkWriteTextAsync(context,
                "NotFoundHandler",
                "text/plain; charset=utf-8",
                404, "Not Found");
        }

        private static async Task OkWriteTextAsync(HttpListenerContext context,
            string data,
            string contentType,
            int httpStatus = 200,
            string httpStatusDescription = "OK")
        {
            var oldResponse = context.Response;
            // Headers are added before any body bytes are written, because HttpListener sends the
            // headers with the first write and they cannot change after that.
            AddCorsHeaders(oldResponse);
            AddNoCacheHeaders(oldResponse);

            var response = context.Response;
            response.ContentType = contentType;
            response.StatusCode = httpStatus;
            response.StatusDescription = httpStatusDescription;
            if (SupportsGzipCompression(context.Request))
            {
                response.AddHeader("Content-Encoding", "gzip");

                // leaveOpen keeps OutputStream open for the main loop to close. The writer is
                // disposed first, flushing its text into the gzip stream, and then the gzip stream
                // is disposed, which writes the compressed trailer.
                using (var gzip = new System.IO.Compression.GZipStream(
                    response.OutputStream,
                    System.IO.Compression.CompressionMode.Compress,
                    true))
                using (var writer = new StreamWriter(
                    gzip, Encoding.UTF8, 4096,
                    leaveOpen: true))
                {
                    await writer.WriteAsync(data)
                        .ConfigureAwait(false);
                }
            }
            else
            {
                using (var writer = new StreamWriter(
                    response.OutputStream, Encoding.UTF8, 4096,
                    leaveOpen: true))
                {
                    await writer.WriteAsync(data)
                        .ConfigureAwait(false);
                }
            }
        }

        private static bool SupportsGzipCompression(HttpListenerRequest request)
        {
            string accept = request.Headers["Accept-Encoding"];
            if (string.IsNullOrEmpty(accept))
                return false;
            // A plain substring test, so any Accept-Encoding value that mentions gzip, even with
            // q=0, turns on compression.
            return accept.Contains("gzip");
        }

        private static void AddNoCacheHeaders(HttpListenerResponse response)
        {
            response.Headers.Add("Cache-Control", "no-cache");
            response.Headers.Add("Pragma", "no-cache");
            response.Headers.Add("Expires", "0");
        }

        private static void AddCorsHeaders(HttpListenerResponse response)
        {
            response.Headers.Add("Access-Control-Allow-Origin", "*");
            response.Headers.Add("Access-Control-Allow-Credentials", "true");
        }

        private void TerminateMainLoop()
        {
            // Cancel first so the loop starts no new pass, then wait for the loop task before
            // stopping the listener.
            this.mainLoopTS_.Cancel();
            if (this.mainLoopTask_ != null &&
                this.mainLoopTask_.IsCompleted == false)
                this.mainLoopTask_.Wait();
            if (this.listener_.IsListening)
            {
                this.listener_.Stop();
                this.listener_.Prefixes.Clear();
            }
        }

        #region IDisposable Support

        public void Dispose()
        {
            TerminateMainLoop();
            this.listener_.Close();
            // The empty using blocks only call Dispose on the token source and the listener.
            using (this.mainLoopTS_) { }
            using (this.listener_) { }
        }

        #endregion IDisposable Support
    }
}
