/*
 * Unit tests of the shared HTTP and JSON helpers. They cover how HttpResult derives Success and
 * ErrorMessage from its fields and how JsonHelper's settings treat null strings. They also cover
 * how HttpGZipClientHandler asks for and unpacks a gzip reply from a real HttpListener on a local
 * port.
 */
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using lib.Http;
using lib.Util;
using Newtonsoft.Json;
using Xunit;

namespace giftcardbal.Tests
{
    public class LibTests
    {
        /// <summary>
        /// Sample has one reference member and one nullable value member, so the JSON test sees how
        /// each kind of null is written.
        /// </summary>
        public class Sample
        {
            public string Name { get; set; }
            public int? Count { get; set; }
        }

        /// <summary>
        /// A transport exception wins over the payload, an HTML payload is reduced to the word
        /// Error, and plain text is passed through. With no payload, the reason phrase and the
        /// status name are joined with a space.
        /// </summary>
        [Fact]
        public void HttpResult_Branches()
        {
            var transport = new HttpResult { HttpSuccess = false, Exception = "refused", Payload = "body", RequestSuccess = false };
            // Success is false whenever the request failed.
            Assert.False(transport.Success);
            Assert.Equal("refused", transport.ErrorMessage);

            var html = new HttpResult { Payload = "<html><body>500</body></html>" };
            Assert.Equal("Error", html.ErrorMessage);

            var text = new HttpResult { Payload = "Invalid email or password" };
            Assert.Equal("Invalid email or password", text.ErrorMessage);

            var empty = new HttpResult { ReasonPhrase = "Not Found", StatusCode = HttpStatusCode.NotFound };
            // Not Found plus the enum name NotFound gives the expected text.
            Assert.Equal("Not Found NotFound", empty.ErrorMessage);

            var ok = new HttpResult { RequestSuccess = true, Payload = "[]" };
            Assert.True(ok.Success);
            // A successful result gives an empty message, not null.
            Assert.Equal("", ok.ErrorMessage);
        }

        /// <summary>
        /// When writing, a null string becomes an empty string while a null int stays null; when
        /// reading, a null string stays null rather than becoming empty.
        /// </summary>
        [Fact]
        public void JsonHelper_WritesNullStringsEmpty_ReadsNullAsNull()
        {
            var json = JsonConvert.SerializeObject(new Sample(), JsonHelper.JsonSettings());
            Assert.Equal("{\"Name\":\"\",\"Count\":null}", json);
            var back = JsonConvert.DeserializeObject<Sample>("{\"Name\":null,\"Count\":null}", JsonHelper.JsonSettings());
            Assert.Null(back.Name);
        }

        [Fact]
        public async Task HttpGZipClientHandler_UnpacksGzipReply()
        {
            // Binding to port 0 lets the system pick a free port; the listener is stopped at once
            // so that HttpListener can take that port.
            var listener = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            using (var server = new HttpListener())
            {
                server.Prefixes.Add("http://127.0.0.1:" + port + "/");
                server.Start();
                string acceptEncoding = null;
                var serve = Task.Run(async () =>
                {
                    var context = await server.GetContextAsync();
                    acceptEncoding = context.Request.Headers["Accept-Encoding"];
                    var packed = new MemoryStream();
                    // leaveOpen is true so that packed can still be read after the gzip stream is
                    // disposed, which writes the gzip trailer.
                    using (var gzip = new GZipStream(packed, CompressionMode.Compress, true))
                    {
                        var body = Encoding.UTF8.GetBytes("packed reply");
                        gzip.Write(body, 0, body.Length);
                    }
                    context.Response.AddHeader("Content-Encoding", "gzip");
                    // packed.Length is read after the gzip stream is closed, when all compressed
                    // bytes are in it.
                    context.Response.OutputStream.Write(packed.ToArray(), 0, (int)packed.Length);
                    context.Response.Close();
                });
                // The second argument makes the client dispose the handler with itself.
                using (var client = new HttpClient(new HttpGZipClientHandler(), true))
                {
                    var text = await client.GetStringAsync("http://127.0.0.1:" + port + "/");
                    // The server task is awaited before asserting, so acceptEncoding has been set
                    // and any server error surfaces here.
                    await serve;
                    // The handler must have advertised gzip and returned the unpacked text.
                    Assert.Contains("gzip", acceptEncoding);
                    Assert.Equal("packed reply", text);
                }
            }
        }
    }
}
