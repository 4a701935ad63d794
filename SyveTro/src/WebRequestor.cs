/*
 * Sends GET, POST, PUT and DELETE requests through HttpWebRequest and wraps each reply in a
 * WebResponse holding the status code and the fully read body. Every method builds a fresh request
 * with the same Accept list, a ClientGuid header and the shared Timeout. POST and PUT then write
 * an optional JSON-text or raw-byte body before reading the response. HTTP error replies arrive as
 * a WebException carrying a response, and these are turned into ordinary WebResponse results, so
 * callers inspect StatusCode instead of catching. The async variants wait through
 * AwaitResponseAsync, which enforces Timeout itself and aborts requests that run past it.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace SyveTro
{
    static class WebRequestor
    {

        #region Properties

        /// <summary>
        /// Timeout in milliseconds for all calls, where 30000 is 30 seconds. Each method copies it
        /// into its request when the request is built, so a change only affects requests created
        /// afterwards. HttpWebRequest does not apply its own Timeout to asynchronous responses, so
        /// AwaitResponseAsync applies the same value.
        /// </summary>
        public static int Timeout { get; set; } = 30000;


        #endregion


        #region Constructors

        /// <summary>
        /// Runs once, before the class is first used. The setting lives on ServicePointManager, not
        /// on this class, so it also applies to other HttpWebRequest code in the same process.
        /// </summary>
        static WebRequestor()
        {
            // присылают статус 100 непонятно для чего - запрашиваю таймаут. Этот костыль спасает ситуацию
            ServicePointManager.Expect100Continue = false;
        }

        #endregion


        #region Methodes

        /// <summary>
        /// Synchronous GET. It blocks for at most Timeout, and the WebResponse constructor reads
        /// the whole body into memory before this returns.
        /// </summary>
        public static WebResponse Get(Uri uUri, Guid gClientGuid)
        {

            try
            {
                // The cast succeeds for http and https URIs. Other schemes create a different
                // WebRequest type, and the resulting InvalidCastException is not caught by the
                // WebException handler below.
                HttpWebRequest hwrkrequest = (HttpWebRequest) WebRequest.Create(uUri.AbsoluteUri);
                hwrkrequest.Method = "GET";
                hwrkrequest.Accept = "application/json,text/plain,*/*";
                // Guid.ToString() produces the hyphenated 8-4-4-4-12 hex form.
                hwrkrequest.Headers.Add("ClientGuid", gClientGuid.ToString());
                hwrkrequest.Timeout = Timeout;
                return new WebResponse((HttpWebResponse) hwrkrequest.GetResponse());
            }
            catch (WebException wex)
            {
                // A 4xx or 5xx reply makes GetResponse throw a WebException whose Response is set,
                // and returning it here gives the caller, for example, a 404 status with its body.
                // Failures with no HTTP reply, such as DNS, connection or timeout errors, leave
                // Response null and are rethrown.
                if (wex.Response is HttpWebResponse) return new WebResponse((HttpWebResponse) wex.Response);

                // A bare throw keeps the original stack trace.
                throw;
            }

        }


        /// <summary>
        /// Builds the same request as Get, but awaits the response through AwaitResponseAsync so
        /// that Timeout still limits the wait.
        /// </summary>
        public static async Task<WebResponse> GetAsync(Uri uUri, Guid gClientGuid)
        {

            try
            {
                HttpWebRequest hwrkrequest = (HttpWebRequest) WebRequest.Create(uUri.AbsoluteUri);
                hwrkrequest.Method = "GET";
                hwrkrequest.Accept = "application/json,text/plain,*/*";
                hwrkrequest.Headers.Add("ClientGuid", gClientGuid.ToString());
                hwrkrequest.Timeout = Timeout;
                return new WebResponse(await AwaitResponseAsync(hwrkrequest));
            }
            catch (WebException wex)
            {
                // Catches both protocol errors from the awaited response and the timeout
                // WebException from AwaitResponseAsync. The timeout exception has no Response, so
                // it is rethrown.
                if (wex.Response is HttpWebResponse) return new WebResponse((HttpWebResponse) wex.Response);

                throw;
            }

        }


        /// <summary>
        /// Sends strContent as UTF-8 JSON text. If strContent is null, the request stream is never
        /// opened and no body is written.
        /// </summary>
        public static WebResponse Post(Uri uUri, Guid gClientGuid, string strContent)
        {

            try
            {
                HttpWebRequest hwrkrequest = (HttpWebRequest) WebRequest.Create(uUri.AbsoluteUri);
                hwrkrequest.Method = "POST";
                // The declared utf-8 charset matches the UTF8Encoding used by the writer below.
                hwrkrequest.ContentType = "application/json; charset=utf-8";
                hwrkrequest.Accept = "application/json,text/plain,*/*";
                hwrkrequest.Headers.Add("ClientGuid", gClientGuid.ToString());
                hwrkrequest.Timeout = Timeout;

                if (strContent != null)
                {
                    // The body must be written and the stream closed before GetResponse is called.
                    // Disposing the inner StreamWriter first flushes its buffered text into this
                    // stream.
                    using (Stream stmRequest = hwrkrequest.GetRequestStream())
                    {
                        // UTF8Encoding(false) makes StreamWriter write the text without a UTF-8
                        // byte order mark.
                        using (StreamWriter strwr = new StreamWriter(stmRequest, new UTF8Encoding(false)))
                        {
                            strwr.Write(strContent);
                        }
                    }
                }

                return new WebResponse((HttpWebResponse) hwrkrequest.GetResponse());
            }
            catch (WebException wex)
            {
                if (wex.Response is HttpWebResponse) return new WebResponse((HttpWebResponse) wex.Response);

                throw;
            }

        }


        /// <summary>
        /// Byte counterpart of the string Post. All Length bytes from offset 0 are written
        /// unchanged as application/octet-stream, and an empty array opens and closes the stream
        /// without writing anything.
        /// </summary>
        public static WebResponse Post(Uri uUri, Guid gClientGuid, byte[] abytContent)
        {

            try
            {
                HttpWebRequest hwrkrequest = (HttpWebRequest) WebRequest.Create(uUri.AbsoluteUri);
                hwrkrequest.Method = "POST";
                hwrkrequest.ContentType = "application/octet-stream";
                hwrkrequest.Accept = "application/json,text/plain,*/*";
                hwrkrequest.Headers.Add("ClientGuid", gClientGuid.ToString());
                hwrkrequest.Timeout = Timeout;

                if (abytContent != null)
                {
                    using (Stream stmRequest = hwrkrequest.GetRequestStream())
                    {
                        // A null array never reaches this line because of the check above.
                        stmRequest.Write(abytContent, 0, abytContent.Length);
                    }
                }

                return new WebResponse((HttpWebResponse) hwrkrequest.GetResponse());
            }
            catch (WebException wex)
            {
                if (wex.Response is HttpWebResponse) return new WebResponse((HttpWebResponse) wex.Response);

                throw;
            }

        }


        /// <summary>
        /// Only the response wait is asynchronous. GetRequestStream and the body write run
        /// synchronously on the calling thread before the first await.
        /// </summary>
        public static async Task<WebResponse> PostAsync(Uri uUri, Guid gClientGuid, string strContent)
        {

            try
            {
                // HttpWebRequest.Create is the static WebRequest.Create reached through the
                // derived class, so the cast behaves as in the other methods.
                HttpWebRequest hwrkrequest = (HttpWebRequest) HttpWebRequest.Create(uUri.AbsoluteUri);
                hwrkrequest.Method = "POST";
                hwrkrequest.ContentType = "application/json; charset=utf-8";
                hwrkrequest.Accept = "application/json,text/plain,*/*";
                hwrkrequest.Headers.Add("ClientGuid", gClientGuid.ToString());
                hwrkrequest.Timeout = Timeout;

                if (strContent != null)
                {
                    using (Stream stmRequest = hwrkrequest.GetRequestStream())
                    {
                        using (StreamWriter strwr = new StreamWriter(stmRequest, new UTF8Encoding(false)))
                        {
                            strwr.Write(strContent);
                        }
                    }
                }

                // The body is already complete here, so only the reply is awaited, bounded by
                // Timeout.
                return new WebResponse(await AwaitResponseAsync(hwrkrequest));
            }
            catch (WebException wex)
            {
                if (wex.Response is HttpWebResponse) return new WebResponse((HttpWebResponse) wex.Response);

                throw;
            }

        }


        /// <summary>
        /// Byte counterpart of the string PostAsync, with the same synchronous body write before
        /// the await.
        /// </summary>
        public static async Task<WebResponse> PostAsync(Uri uUri, Guid gClientGuid, byte[] abytContent)
        {

            try
            {
                HttpWebRequest hwrkrequest = (HttpWebRequest) HttpWebRequest.Create(uUri.AbsoluteUri);
                hwrkrequest.Method = "POST";
                hwrkrequest.ContentType = "application/octet-stream";
                hwrkrequest.Accept = "application/json,text/plain,*/*";
                hwrkrequest.Headers.Add("ClientGuid", gClientGuid.ToString());
                hwrkrequest.Timeout = Timeout;

                if (abytContent != null)
                {
                    using (Stream stmRequest = hwrkrequest.GetRequestStream())
                    {
                        stmRequest.Write(abytContent, 0, abytContent.Length);
                    }
                }

                return new WebResponse(await AwaitResponseAsync(hwrkrequest));
            }
            catch (WebException wex)
            {
                if (wex.Response is HttpWebResponse) return new WebResponse((HttpWebResponse) wex.Response);

                throw;
            }

        }


        /// <summary>
        /// Same steps as the string Post, apart from the PUT method.
        /// </summary>
        public static WebResponse Put(Uri uUri, Guid gClientGuid, string strContent)
        {

            try
            {
                HttpWebRequest hwrkrequest = (HttpWebRequest) HttpWebRequest.Create(uUri.AbsoluteUri);
                hwrkrequest.Method = "PUT";
                hwrkrequest.ContentType = "application/json; charset=utf-8";
                hwrkrequest.Accept = "application/json,text/plain,*/*";
                hwrkrequest.Headers.Add("ClientGuid", gClientGuid.ToString());
                hwrkrequest.Timeout = Timeout;

                if (strContent != null)
                {
                    using (Stream stmRequest = hwrkrequest.GetRequestStream())
                    {
                        using (StreamWriter strwr = new StreamWriter(stmRequest, new UTF8Encoding(false)))
                        {
                            strwr.Write(strContent);
                        }
                    }
                }

                return new WebResponse((HttpWebResponse) hwrkrequest.GetResponse());
            }
            catch (WebException wex)
            {
                if (wex.Response is HttpWebResponse) return new WebResponse((HttpWebResponse) wex.Response);

                throw;
            }

        }


        /// <summary>
        /// Same steps as the byte Post, apart from the PUT method.
        /// </summary>
        public static WebResponse Put(Uri uUri, Guid gClientGuid, byte[] abytContent)
        {

            try
            {
                HttpWebRequest hwrkrequest = (HttpWebRequest) WebRequest.Create(uUri.AbsoluteUri);
                hwrkrequest.Method = "PUT";
                hwrkrequest.ContentType = "application/octet-stream";
                hwrkrequest.Accept = "application/json,text/plain,*/*";
                hwrkrequest.Headers.Add("ClientGuid", gClientGuid.ToString());
                hwrkrequest.Timeout = Timeout;

                if (abytContent != null)
                {
                    using (Stream stmRequest = hwrkrequest.GetRequestStream())
                    {
                        stmRequest.Write(abytContent, 0, abytContent.Length);
                    }
                }

                return new WebResponse((HttpWebResponse) hwrkrequest.GetResponse());
            }
            catch (WebException wex)
            {
                if (wex.Response is HttpWebResponse) return new WebResponse((HttpWebResponse) wex.Response);

                throw;
            }

        }


        /// <summary>
        /// Same steps as the string PostAsync, apart from the PUT method.
        /// </summary>
        public static async Task<WebResponse> PutAsync(Uri uUri, Guid gClientGuid, string strContent)
        {

            try
            {
                HttpWebRequest hwrkrequest = (HttpWebRequest) WebRequest.Create(uUri.AbsoluteUri);
                hwrkrequest.Method = "PUT";
                hwrkrequest.ContentType = "application/json; charset=utf-8";
                hwrkrequest.Accept = "application/json,text/plain,*/*";
                hwrkrequest.Headers.Add("ClientGuid", gClientGuid.ToString());
                hwrkrequest.Timeout = Timeout;

                if (strContent != null)
                {
                    using (Stream stmRequest = hwrkrequest.GetRequestStream())
                    {
                        using (StreamWriter strwr = new StreamWriter(stmRequest, new UTF8Encoding(false)))
                        {
                            strwr.Write(strContent);
                        }
                    }
                }

                return new WebResponse(await AwaitResponseAsync(hwrkrequest));
            }
            catch (WebException wex)
            {
                if (wex.Response is HttpWebResponse) return new WebResponse((HttpWebResponse) wex.Response);

                throw;
            }

        }


        /// <summary>
        /// Same steps as the byte PostAsync, apart from the PUT method.
        /// </summary>
        public static async Task<WebResponse> PutAsync(Uri uUri, Guid gClientGuid, byte[] abytContent)
        {

            try
            {
                HttpWebRequest hwrkrequest = (HttpWebRequest) WebRequest.Create(uUri.AbsoluteUri);
                hwrkrequest.Method = "PUT";
                hwrkrequest.ContentType = "application/octet-stream";
                hwrkrequest.Accept = "application/json,text/plain,*/*";
                hwrkrequest.Headers.Add("ClientGuid", gClientGuid.ToString());
                hwrkrequest.Timeout = Timeout;

                if (abytContent != null)
                {
                    using (Stream stmRequest = hwrkrequest.GetRequestStream())
                    {
                        stmRequest.Write(abytContent, 0, abytContent.Length);
                    }
                }

                return new WebResponse(await AwaitResponseAsync(hwrkrequest));
            }
            catch (WebException wex)
            {
                if (wex.Response is HttpWebResponse) return new WebResponse((HttpWebResponse) wex.Response);

                throw;
            }

        }


        /// <summary>
        /// Sends no body and no Content-Type, so the URI and headers alone identify the target.
        /// </summary>
        public static WebResponse Delete(Uri uUri, Guid gClientGuid)
        {

            try
            {
                HttpWebRequest hwrkrequest = (HttpWebRequest) WebRequest.Create(uUri.AbsoluteUri);
                hwrkrequest.Method = "DELETE";
                hwrkrequest.Accept = "application/json,text/plain,*/*";
                hwrkrequest.Headers.Add("ClientGuid", gClientGuid.ToString());
                hwrkrequest.Timeout = Timeout;
                return new WebResponse((HttpWebResponse) hwrkrequest.GetResponse());
            }
            catch (WebException wex)
            {
                if (wex.Response is HttpWebResponse) return new WebResponse((HttpWebResponse) wex.Response);

                throw;
            }

        }


        /// <summary>
        /// Async form of Delete, with the wait bounded through AwaitResponseAsync.
        /// </summary>
        public static async Task<WebResponse> DeleteAsync(Uri uUri, Guid gClientGuid)
        {

            try
            {
                HttpWebRequest hwrkrequest = (HttpWebRequest) WebRequest.Create(uUri.AbsoluteUri);
                hwrkrequest.Method = "DELETE";
                hwrkrequest.Accept = "application/json,text/plain,*/*";
                hwrkrequest.Headers.Add("ClientGuid", gClientGuid.ToString());
                hwrkrequest.Timeout = Timeout;
                return new WebResponse(await AwaitResponseAsync(hwrkrequest));
            }
            catch (WebException wex)
            {
                if (wex.Response is HttpWebResponse) return new WebResponse((HttpWebResponse) wex.Response);

                throw;
            }

        }

        /// <summary>
        /// Awaits the response for at most the request's Timeout, then aborts the request.
        /// </summary>
        private static async Task<HttpWebResponse> AwaitResponseAsync(HttpWebRequest hwrkrequest)
        {
            // Starts the request and obtains the response task, which is then raced against a
            // delay of Timeout milliseconds.
            Task<System.Net.WebResponse> tskresponse = hwrkrequest.GetResponseAsync();
            // WhenAny returns whichever task finishes first. With Timeout 30000, a reply arriving
            // after 31 seconds loses to the delay and takes the abort path. A faulted response
            // task also counts as finished and falls through to the await below. A Timeout of -1
            // makes Task.Delay never complete, so there is no limit.
            if (await Task.WhenAny(tskresponse, Task.Delay(hwrkrequest.Timeout)) != tskresponse)
            {
                // Stops the pending request before the timeout is reported.
                hwrkrequest.Abort();
                // Status Timeout with no Response makes the caller's catch rethrow this exception
                // rather than wrap it.
                throw new WebException("The operation has timed out.", WebExceptionStatus.Timeout);
            }
            // Awaiting the finished task yields the response or rethrows its WebException. Callers
            // turn that exception into a WebResponse when it carries an HTTP reply.
            return (HttpWebResponse) await tskresponse;
        }

        #endregion

    }
}
