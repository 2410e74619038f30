using System.Net;
using System.Net.Http;

namespace lib.Http
{
    /// <summary>
    /// Asks the server for a gzip or deflate body and unpacks it before the caller reads it.
    /// </summary>
    public class HttpGZipClientHandler : HttpClientHandler
    {
        public HttpGZipClientHandler()
        {
            AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
        }
    }
}
