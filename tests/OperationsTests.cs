/*
 * Checks job-starting endpoints, event filtering, URL shortening and XML-to-JSON message
 * conversion against the running application, one endpoint group per test. Each test calls the
 * shared Get and Post helpers and checks fields of the returned JSON or the expected failure
 * status.
 */
using Microsoft.AspNetCore.Mvc.Testing;
using System.Linq;
using System.Net;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>Jobs, events, short URLs and message conversion.</summary>
    public class OperationsTests : Api
    {
        public OperationsTests(WebApplicationFactory<Program> factory) : base(factory) { }

        [Fact]
        public void DRBackupAndLogFilesStartJobs()
        {
            int backupJob = (int)Post("CommServ/DRBackup", "{\"backupType\":1}")["jobIds"][0];
            // The log-file job started right after a DR backup must get the next job id, so ids
            // are expected in sequence.
            Assert.Equal(backupJob + 1, (int)Post("CommServ/SendLogFile", "{}")["jobIds"][0]);
        }

        [Fact]
        public void DRBackupChecksItsLevel()
        {
            // backupType 0 is refused as incorrect, 7 as not supported, and a missing body as
            // unsupported input, each with 400.
            AssertError(Post("CommServ/DRBackup", "{\"backupType\":0}", HttpStatusCode.BadRequest), "Incorrect");
            AssertError(Post("CommServ/DRBackup", "{\"backupType\":7}", HttpStatusCode.BadRequest), "Not Supported");
            AssertError(Post("CommServ/DRBackup", null, HttpStatusCode.BadRequest), "Unsupported input");
        }

        [Fact]
        public void EventsAreFiltered()
        {
            // Local helper that collects event ids in the order returned, so each assertion also
            // checks ordering.
            int[] Ids(string query) => Get("/Events?" + query)["events"].AsArray().Select(e => (int)e["id"]).ToArray();
            Assert.Equal(new[] { 101, 102, 104 }, Ids(""));
            Assert.Equal(new[] { 102, 104 }, Ids("clientId=3"));
            // Event 103 is absent from the unfiltered list and appears here, where the time window
            // comes with showGuiAudit=true.
            Assert.Equal(new[] { 102, 103 }, Ids("fromTime=1765050000&toTime=1765250000&showGuiAudit=true"));
            // Turning off both major and critical events leaves only 101.
            Assert.Equal(new[] { 101 }, Ids("showMajor=false&showCritical=false"));
            Assert.Equal(new[] { 102 }, Ids("showAnomalous=true"));
            Assert.Equal(new[] { 104 }, Ids("jobId=4"));
            Assert.Equal("Backup job failed.", (string)Get("/Events/102")["description"]);
            // An unknown event id answers 404.
            Get("/Events/999", HttpStatusCode.NotFound);
        }

        [Fact]
        public void ShortUrlLeadsBackToTheLongOne()
        {
            const string url = "\"https://cs01.example.com/reports/daily\"";
            // The body is a JSON string literal, hence the quotes that Trim strips for the
            // comparison; flag=0 and no flag must give the same short URL, and flag=1 expands it
            // back to the long one.
            string shortUrl = (string)Post("CommServ/ShortUrl?flag=0", url)["shortUrl"];
            Assert.Equal(shortUrl, (string)Post("CommServ/ShortUrl", url)["shortUrl"]);
            Assert.Equal(url.Trim('"'), (string)Post("CommServ/ShortUrl?flag=1", "\"" + shortUrl + "\"")["longUrl"]);
        }

        [Fact]
        public void XmlMessageIsGivenAsJson()
        {
            var message = Post("JsonObject",
                "\"<App_SetSMTPInfo smtpServer='mail.example.com'><processinginstructioninfo><user userId='1'/></processinginstructioninfo></App_SetSMTPInfo>\"");
            // Attributes and nested elements become JSON properties, and the userId attribute can
            // be read back as an int.
            Assert.Equal("mail.example.com", (string)message["smtpServer"]);
            Assert.Equal(1, (int)message["processinginstructioninfo"]["user"]["userId"]);
            // An unknown root element and malformed XML are both refused with 400.
            Post("JsonObject", "\"<NoSuchMessage/>\"", HttpStatusCode.BadRequest);
            Post("JsonObject", "\"<App_SetSMTPInfo>\"", HttpStatusCode.BadRequest);
        }
    }
}
