/*
 * Event data for one logged HTTP exchange: the request's method, absolute URI and body, plus the
 * status code and body copied from a WebResponse.
 */
using System;

namespace SyveTro
{
    public class WebRequestLoggedEventArgs : EventArgs
    {

        #region Properties

        public string Method { get; }
        public string Uri { get; }
        public byte[] RequestBody { get; }
        public System.Net.HttpStatusCode ResponseStatusCode { get; }
        public byte[] ResponseBody { get; }

        #endregion


        #region Constructors

        internal WebRequestLoggedEventArgs(string strMethod, Uri uUri, byte[] abytRequestBody, WebResponse wrResponse) : base()
        {
            this.Method = strMethod;
            // Only the absolute URI string is kept. A null uUri or wrResponse throws a
            // NullReferenceException here.
            this.Uri = uUri.AbsoluteUri;
            this.RequestBody = abytRequestBody;
            this.ResponseStatusCode = wrResponse.StatusCode;
            this.ResponseBody = wrResponse.ResponseBytes;
        }

        #endregion

    }
}
