/*
 * Hosts the server in this process through WebApp.Start and Startup.Configuration, on a free
 * loopback port, and checks the JSON that each endpoint answers. Every instance, and xUnit makes
 * one per test, creates its own temp folder holding an empty printer file lp0, points
 * USB_PRINTERS_DIR at it and starts a server; Dispose stops that server and deletes the folder. A
 * test checks what was printed by reading lp0 and sets what the printer reports by writing
 * lp0.status.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Owin.Hosting;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ZebraPrintServer.Tests
{
    // The server as Program joins it, on a 127.0.0.1 port, with its printers as files in a folder of the test's own.
    public class ServerTests : IDisposable
    {
        /// <summary>
        /// A random name under the temp folder keeps each instance's printer files apart.
        /// </summary>
        private readonly string _printers = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly string _printer;
        private readonly string _url = FreeUrl();
        private readonly HttpClient _client = new HttpClient();
        private readonly IDisposable _server;

        public ServerTests()
        {
            Directory.CreateDirectory(_printers);
            _printer = Path.Combine(_printers, "lp0");
            File.WriteAllText(_printer, "");
            // The variable is process-wide and read each time USB printers are discovered, so it
            // is set before the server starts taking calls.
            Environment.SetEnvironmentVariable("USB_PRINTERS_DIR", _printers);
            _server = Start(_url, false);
        }

        public void Dispose()
        {
            _server.Dispose();
            Directory.Delete(_printers, true);
        }

        /// <summary>
        /// Binding port 0 makes the OS choose a free port, which is read and released at once for
        /// the server to bind. The trailing slash is needed because HttpListener prefixes must end
        /// with one and callers append paths such as status directly.
        /// </summary>
        internal static string FreeUrl()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return $"http://127.0.0.1:{port}/";
        }

        /// <summary>
        /// Builds the app as the program does, from Startup and an AppConfig; with useDummyPrinter
        /// false the printers are the files in USB_PRINTERS_DIR. Disposing the result stops
        /// listening.
        /// </summary>
        private static IDisposable Start(string url, bool useDummyPrinter)
        {
            var appCfg = new AppConfig { UseDummyPrinter = useDummyPrinter };
            return WebApp.Start(new StartOptions(url), appBuilder => new Startup().Configuration(appBuilder, appCfg));
        }

        private async Task<JObject> Get(string url)
        {
            return JObject.Parse(await _client.GetStringAsync(url));
        }

        /// <summary>
        /// Parses the body whatever the HTTP status code, so an answer with status error is read
        /// like one with ok.
        /// </summary>
        private async Task<JObject> Post(string path, HttpContent content)
        {
            HttpResponseMessage response = await _client.PostAsync(_url + path, content);
            return JObject.Parse(await response.Content.ReadAsStringAsync());
        }

        private Task<JObject> Post(string path, object body)
        {
            return Post(path, new StringContent(JObject.FromObject(body).ToString(), Encoding.UTF8, "application/json"));
        }

        // Mono refuses to open a file for itself alone while a connection of this process still holds it.
        private void AssertPrinterClosed()
        {
            // If the file is still held the open throws and fails the test; otherwise the stream
            // is closed at once.
            new FileStream(_printer, FileMode.Open, FileAccess.Read, FileShare.None).Dispose();
        }

        /// <summary>
        /// Holds every part but the file content; callers add a file part to complete it, or leave
        /// it out to test the missing-part error.
        /// </summary>
        private MultipartFormDataContent UploadForm(string connectionType = "direct")
        {
            return new MultipartFormDataContent
            {
                { new StringContent(_printer), "printerAddress" },
                { new StringContent(connectionType), "connectionType" },
                { new StringContent("logo.grf"), "fileName" }
            };
        }

        [Fact]
        public async Task Status_AnswersServerTimeAndVersion()
        {
            JObject res = await Get(_url + "status");

            Assert.Equal("ok", (string)res["status"]);
            Assert.True(DateTime.TryParse((string)res["data"]["serverTime"], out _));
            Assert.Equal(typeof(Startup).Assembly.GetName().Version.ToString(3), (string)res["data"]["versionInfo"]["version"]);
        }

        [Fact]
        public async Task Print_WritesTheZplToThePrinter_OrAnswersWhyNot()
        {
            Assert.Equal("ok", (string)(await Post("print", new { printer = _printer, connectionType = "direct", zpl = "^XA^FDHi^FS^XZ" }))["status"]);
            Assert.Equal("ok", (string)(await Post("print", new { printer = _printer, connectionType = "driver", zpl = "^XA^XZ" }))["status"]);
            // Both connection types reach the same file and each write seeks to its end, so the
            // two prints appear in order: ^XA^FDHi^FS^XZ, then ^XA^XZ.
            Assert.Equal("^XA^FDHi^FS^XZ^XA^XZ", File.ReadAllText(_printer));
            AssertPrinterClosed();

            // lp09 doesn't exist, so opening it fails and the error message names that path.
            JObject res = await Post("print", new { printer = _printer + "9", connectionType = "direct", zpl = "^XA^XZ" });
            Assert.Equal("error", (string)res["status"]);
            Assert.Contains("lp09", (string)res["errorMsg"]);
        }

        [Fact]
        public async Task UploadFile_SendsTheFileBehindItsHeader_AndNeedsEveryPart()
        {
            JObject res = await Post("upload-file", UploadForm());
            Assert.Equal("Printer address, connection type, file name and file content are required", (string)res["errorMsg"]);
            Assert.Equal("", File.ReadAllText(_printer));

            MultipartFormDataContent form = UploadForm();
            form.Add(new ByteArrayContent(new byte[] { 1, 2, 255 }), "file", "logo.grf");
            Assert.Equal("ok", (string)(await Post("upload-file", form))["status"]);
            // The expected header, worked for this upload: the file name upper-cased as LOGO.GRF,
            // the length of the 3-byte body as 00000003, and each line ended by
            // Environment.NewLine including the last; the raw bytes 1, 2, 255 follow it.
            string header = string.Join(Environment.NewLine, "! CISDFCRC16", "0000", "LOGO.GRF", "00000003", "0000", "");
            Assert.Equal(Encoding.UTF8.GetBytes(header).Concat(new byte[] { 1, 2, 255 }), File.ReadAllBytes(_printer));

            form = UploadForm("driver");
            form.Add(new ByteArrayContent(new byte[] { 1 }), "file", "logo.grf");
            Assert.Equal("ok", (string)(await Post("upload-file", form))["status"]);
            AssertPrinterClosed();
        }

        [Fact]
        public async Task Printers_ListsThePrinterFiles()
        {
            // A status file beside lp0 must not be listed as a printer, and Single fails if it is.
            // The name lp0 comes from the file's name.
            File.WriteAllText(_printer + ".status", "");

            JToken printer = Assert.Single((await Get(_url + "printers"))["data"]);
            Assert.Equal(_printer, (string)printer["address"]);
            Assert.Equal("lp0", (string)printer["name"]);
            Assert.Equal("direct", (string)printer["connectionType"]);
        }

        [Fact]
        public async Task TestConnection_OpensThePrinter_OrAnswersWhyNot()
        {
            Assert.Equal("ok", (string)(await Post("printers/test-connection", new { printerAddress = _printer, connectionType = "direct" }))["status"]);
            Assert.Equal("error", (string)(await Post("printers/test-connection", new { printerAddress = _printer + "9", connectionType = "driver" }))["status"]);

            // An existing printer with an unknown type still fails, and the message quotes the
            // type.
            JObject res = await Post("printers/test-connection", new { printerAddress = _printer, connectionType = "serial" });
            Assert.Equal("error", (string)res["status"]);
            Assert.Equal("Unsupported connection type 'serial'", (string)res["errorMsg"]);
        }

        [Fact]
        public async Task GetStatus_TellsWhatKeepsThePrinterFromPrinting()
        {
            // No status file yet means no blocking words, so the printer counts as ready.
            Assert.Equal("ok", (string)(await Post("printers/get-status", new { printerAddress = _printer, connectionType = "direct" }))["status"]);

            File.WriteAllText(_printer + ".status", "paused");
            // The word paused alone makes the printer not ready and gives this message, over the
            // driver connection as well.
            JObject res = await Post("printers/get-status", new { printerAddress = _printer, connectionType = "driver" });
            Assert.Equal("error", (string)res["status"]);
            Assert.Equal("Printer is paused", (string)res["errorMsg"]);
            AssertPrinterClosed();

            // get-status words an unknown type differently from test-connection.
            Assert.Equal("Unknown connection type", (string)(await Post("printers/get-status", new { printerAddress = _printer, connectionType = "serial" }))["errorMsg"]);
        }

        [Fact]
        public async Task DummyPrinter_StandsInForThePrinters()
        {
            string url = FreeUrl();
            // A second server on another URL beside the one the constructor started; the using
            // block stops it at the end.
            using (Start(url, true))
            {
                Assert.Equal("Dummy printer", (string)(await Get(url + "printers"))["data"][0]["name"]);
            }
        }

        [Fact]
        public async Task Cors_LetsAnotherOriginCall()
        {
            // A preflight: the handler answers it itself, echoing the requested method and headers
            // and the request's own origin.
            var preflight = new HttpRequestMessage(HttpMethod.Options, _url + "print");
            preflight.Headers.Add("Origin", "http://labels.test");
            preflight.Headers.Add("Access-Control-Request-Method", "POST");
            preflight.Headers.Add("Access-Control-Request-Headers", "content-type");
            HttpResponseMessage response = await _client.SendAsync(preflight);

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Equal("http://labels.test", response.Headers.GetValues("Access-Control-Allow-Origin").Single());
            Assert.Equal("POST", response.Headers.GetValues("Access-Control-Allow-Methods").Single());
            Assert.Equal("content-type", response.Headers.GetValues("Access-Control-Allow-Headers").Single());

            // An ordinary cross-origin call gets its origin echoed too.
            var call = new HttpRequestMessage(HttpMethod.Get, _url + "status");
            call.Headers.Add("Origin", "http://labels.test");
            Assert.Equal("http://labels.test", (await _client.SendAsync(call)).Headers.GetValues("Access-Control-Allow-Origin").Single());
        }
    }
}
