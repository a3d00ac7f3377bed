/*
 * Exercises the licence endpoints through a client from WebApplicationFactory and checks that
 * uploaded, applied, path-based and cloud-downloaded licences all end in refusal. Uploads go
 * through Upload, which posts XML with an opType query value and hands the response to Respond,
 * which checks the status code before the body is parsed as JSON. The cloud test finds a free
 * loopback port, starts a Python stub licensing server on it and points the licenseServerBaseUrl
 * global parameter at it. It then resets that parameter afterwards so later tests see no licence
 * server.
 */
using Microsoft.AspNetCore.Mvc.Testing;
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>Licences: none is ever accepted, whatever the way it comes.</summary>
    public class LicenseTests : Api
    {
        /// <summary>
        /// Minimal licence XML with a single activation key element, reused by the tests so that
        /// mostly opType varies between calls.
        /// </summary>
        private const string LicenseFile = "<License><Activationkey>KEY</Activationkey></License>";

        public LicenseTests(WebApplicationFactory<Program> factory) : base(factory) { }

        /// <summary>
        /// Blocks on the request with .Result instead of awaiting, which keeps the test methods
        /// synchronous; status defaults to 200, so callers pass it only when they expect a failure.
        /// </summary>
        private JsonNode Upload(int opType, string body, HttpStatusCode status = HttpStatusCode.OK) =>
            JsonNode.Parse(Respond(Client.PostAsync("License?opType=" + opType,
                new StringContent(body, Encoding.UTF8, "application/xml")).Result, status));

        private static string Respond(HttpResponseMessage response, HttpStatusCode status)
        {
            // The status is asserted before the body is read, so a wrong status fails as a status
            // mismatch and not as a JSON parse error on an unexpected body.
            Assert.Equal(status, response.StatusCode);
            return response.Content.ReadAsStringAsync().Result;
        }

        [Fact]
        public void NoLicenseIsInstalled()
        {
            Assert.Empty(Get("getApplicationLicenses")["licenses"].AsArray());
            Assert.Equal("6F0B2C1E-7A4D-4E39-9C55-2B8E1D3A7F60", (string)Get("CommcellRegistrationInformation")["csGUID"]);
            Assert.Equal(3, (int)Get("CommServ/LicenseUsage")["usage"][0]["used"]);
        }

        [Fact]
        public void UploadedLicenseIsKeptThenRefusedWhenApplied()
        {
            // An upload with opType 1 is accepted and turns the availability status true; applying
            // with opType 2 and an empty body then fails validation and turns it false again.
            AssertOk(Upload(1, LicenseFile));
            Assert.True((bool)Get("License/AvailabilityStatus"));
            AssertError(Upload(2, ""), "could not be validated");
            Assert.False((bool)Get("License/AvailabilityStatus"));
            // Once the availability status is false, a repeat apply with opType 2 returns
            // errorCode 5 instead of the validation message seen at the first apply.
            Assert.Equal(5, (int)Upload(2, "")["errorCode"]);
            AssertError(Upload(0, LicenseFile), "could not be validated");
            AssertError(Post("updateLicense", "{\"localPathOfLicenseFile\":\"/tmp/license.xml\"}"), "could not be validated");
        }

        [Fact]
        public void InvalidUploadsAreRejected()
        {
            // A body that is not licence XML is refused with a 500, and opType 3 is refused with a
            // 500 whose message echoes the value.
            AssertError(Upload(0, "Activationkey", HttpStatusCode.InternalServerError), "invalid License File");
            AssertError(Upload(3, LicenseFile, HttpStatusCode.InternalServerError), "opType: [3]");
            // updateLicense without a body yields 400, and the response body is not examined.
            Post("updateLicense", null, HttpStatusCode.BadRequest);
        }

        [Fact]
        public void DownloadFromCloudIsRefused()
        {
            const string request = "{\"commCellId\":2,\"guid\":\"6F0B2C1E-7A4D-4E39-9C55-2B8E1D3A7F60\"}";
            // With no licence server configured the cloud download fails with errorCode 7; the
            // same request gives errorCode 3 later, once the stub server answers.
            Assert.Equal(7, (int)Post("License/DownloadFromCloud", request)["errorResp"]["errorCode"]);

            // Binding to port 0 has the operating system pick a free port, and the listener is
            // stopped at once so the stub script can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            string root = AppContext.BaseDirectory;
            // Walks up parent directories from the test output folder until one contains a stubs
            // folder, where the stub server script lives.
            while (!Directory.Exists(Path.Combine(root, "stubs")))
            {
                root = Path.GetDirectoryName(root);
            }
            using var server = Process.Start("python3", $"{Path.Combine(root, "stubs", "licensing_server.py")} {port}");
            try
            {
                // Polls up to 50 times, 100 ms apart, so about five seconds, for the stub to
                // accept connections; the test carries on either way, and the assertions below
                // fail if it never came up.
                for (int tries = 0; !Connects(port) && tries < 50; tries++)
                {
                    Thread.Sleep(100);
                }
                // Points the application at the stub; the finally block puts back an empty value
                // so later tests in the same application see no licence server.
                AssertOk(Post("setGlobalParam", $"{{\"name\":\"licenseServerBaseUrl\",\"value\":\"http://127.0.0.1:{port}\"}}"));
                JsonNode refused = Post("License/DownloadFromCloud", request)["errorResp"];
                Assert.Equal(3, (int)refused["errorCode"]);
                AssertError(refused, "No license was found for CommCell id [2]");
            }
            finally
            {
                // The stub is killed and the parameter reset even when an assertion above failed.
                server.Kill();
                Post("setGlobalParam", "{\"name\":\"licenseServerBaseUrl\",\"value\":\"\"}");
            }
        }

        /// <summary>
        /// Any successful TCP connect counts as ready; a refused connection raises SocketException,
        /// which means the stub is not listening yet.
        /// </summary>
        private static bool Connects(int port)
        {
            try
            {
                using var client = new TcpClient("127.0.0.1", port);
                return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        [Fact]
        public void EulaAcceptanceIsStored()
        {
            // Sets both EULA flags through the API, then reads them back through CommServRef
            // topics, so the check covers what was stored and not only the response.
            AssertOk(Post("SetEULAFlag", "{\"eulaFlag\":1}"));
            AssertOk(Send(HttpMethod.Put, "License/MetallicEula", "{\"accepted\":true}"));
            Assert.Equal(1, (int)CommServRef.Topic("EULAFlag")["eulaFlag"]);
            Assert.True((bool)CommServRef.Topic("MetallicEulaInfo")["accepted"]);
        }
    }
}
