/*
 * Records the outcome of an HTTP call and keeps two kinds of failure apart: a transport failure,
 * reported through HttpSuccess and Exception, and a response that arrived but failed, reported
 * through RequestSuccess, Payload, StatusCode and ReasonPhrase.
 */
using System.Net;

namespace lib.Http
{
    public class HttpResult
    {
        public bool HttpSuccess { get; set; } = true;

        public bool Success
        {
            get
            {
                return HttpSuccess
                    && RequestSuccess;
            }
        }

        /// <summary>
        /// A transport failure takes priority. An HTML payload becomes "Error", any other payload
        /// is returned as is, and an empty payload gives, for example, "Not Found NotFound".
        /// Success yields "".
        /// </summary>
        public string ErrorMessage
        {
            get
            {
                if (!HttpSuccess)
                {
                    return Exception;
                }

                if (!RequestSuccess)
                {
                    if (!string.IsNullOrWhiteSpace(Payload))                    
                        return (Payload.IndexOf("<html") != -1) ? "Error" : Payload;                    
                    else
                    return ReasonPhrase + " " + StatusCode.ToString();
                }

                return "";
            }
        }

        /// <summary>
        /// Defaults to false, so Success stays false until a caller sets this.
        /// </summary>
        public bool RequestSuccess { get; set; }
        public string Payload { get; set; }
        public HttpStatusCode StatusCode { get; set; }
        public string ReasonPhrase { get; set; }
        public string Exception { get; set; }
    }
}
