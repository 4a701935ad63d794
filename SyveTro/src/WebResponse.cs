/*
 * Holds an HTTP status code and the fully buffered response body, built from either an
 * HttpResponseMessage or an HttpWebResponse. In both cases the body is read to its end inside the
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace SyveTro
{
    class WebResponse
    {

        #region Properties

        public HttpStatusCode StatusCode { get; }
        /// <summary>
        /// Any code below 400 counts as success, so 1xx and 3xx codes such as 302 pass while 404
        /// fails.
        /// </summary>
        public bool IsSuccessStatusCode => (int) this.StatusCode < 400;

        public byte[] ResponseBytes { get; private set; }
        /// <summary>
        /// Decodes the bytes as UTF-8 on every access, whatever charset the response declared.
        /// </summary>
        public string ResponseString => Encoding.UTF8.GetString(ResponseBytes);

        #endregion


        #region Constructors

        public WebResponse(HttpResponseMessage hrmResponse)
        {
            this.StatusCode = hrmResponse.StatusCode;
            // Blocks until the body has been read. A failed read surfaces as an
            // AggregateException.
            Task.WaitAll(new[] {this.LoadResult(hrmResponse)});
        }

        public WebResponse(HttpWebResponse hwrResponse)
        {
            this.StatusCode = hwrResponse.StatusCode;
            using (var inStream = hwrResponse.GetResponseStream())
            {
                using (var outStream = new MemoryStream())
                {
                    inStream.CopyTo(outStream);
                    this.ResponseBytes = outStream.ToArray();
                }
            }
        }

        #endregion


        #region Methodes

        private async Task LoadResult(HttpResponseMessage hrmResponse)
        {
            this.ResponseBytes = await hrmResponse.Content.ReadAsByteArrayAsync();
        }

        #endregion

    }
}
