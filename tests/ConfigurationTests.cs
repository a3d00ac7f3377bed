using Microsoft.AspNetCore.Mvc.Testing;
using System.Net;
using System.Net.Http;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>Configurations the CommServe stores and gives back.</summary>
    public class ConfigurationTests : Api
    {
        public ConfigurationTests(WebApplicationFactory<Program> factory) : base(factory) { }

        [Theory]
        [InlineData("CommServ/SNMPV3Configuration")]
        [InlineData("CommServ/AddRemoveSoftware/CommserveSoftwareCache")]
        [InlineData("CommServ/AddRemoveSoftware/RemoteSoftwareCache")]
        [InlineData("CommServ/AddRemoveSoftware/ExcludedMachines")]
        [InlineData("CommServ/AuditTrail")]
        [InlineData("CommServ/CustomCalendar")]
        [InlineData("CommServ/FTPServerConfiguration")]
        [InlineData("CommServ/JobManagementSetting")]
        [InlineData("CommServ/MetricsReporting")]
        [InlineData("CommServ/WebServerConfiguration")]
        [InlineData("/Commcell/InternetOptions/Proxy")]
        public void PostedConfigurationIsReadBack(string path)
        {
            AssertOk(Post(path, "{\"setting\":\"" + path + "\"}"));
            Assert.Equal(path, (string)Get(path)["setting"]);
        }

        [Fact]
        public void DataInterfacePairsAreReadBackForAClientOrAPair()
        {
            AssertOk(Post("CommServ/DataInterfacePairs", "{\"pairs\":[\"10.0.0.2-10.0.0.3\"]}"));
            // One stored pair is expected back whether it is asked for by client id alone or by
            // source client 2 with destination group 5.
            Assert.Equal("10.0.0.2-10.0.0.3", (string)Get("CommServ/DataInterfacePairs?ClientId=2")["pairs"][0]);
            Assert.Equal("10.0.0.2-10.0.0.3", (string)Get("v2/CommServ/DataInterfacePairs?SourceClientId=2&DestClientGroupId=5")["pairs"][0]);
            // The v2 path needs both ends of a pair. Giving only a destination client names the
            // missing source, and giving only a source group names the missing destination, each
            // with 400.
            AssertError(Get("v2/CommServ/DataInterfacePairs?DestClientId=3", HttpStatusCode.BadRequest), "source");
            AssertError(Get("v2/CommServ/DataInterfacePairs?SourceClientGroupId=4", HttpStatusCode.BadRequest), "destination");
        }

        [Fact]
        public void FailoverSectionsAreGivenOnlyWhenAsked()
        {
            AssertOk(Post("CommServ/Failover", "{\"alertInfo\":{\"alertId\":1},\"miscSettings\":{\"autoFailover\":true}}"));
            // With getAlertInfo=false the alertInfo section is left out of the reply, while the
            // miscSettings posted beside it still comes back.
            var config = Get("CommServ/Failover?getAlertInfo=false").AsObject();
            Assert.False(config.ContainsKey("alertInfo"));
            Assert.True((bool)config["miscSettings"]["autoFailover"]);
        }

        [Fact]
        public void EmailConfigurationIsStoredAndTested()
        {
            // Before any SMTP server is stored, the test action is expected to fail. This holds
            // only if the loaded data holds none and no earlier test stores one.
            AssertError(Post("CommServ/EmailConfiguration/Action/Test", "{}"), "No SMTP server");
            AssertOk(Post("CommServ/EmailConfiguration", "{\"smtpServer\":\"mail.example.com\"}"));
            Assert.Equal("mail.example.com", (string)Get("CommServ/EmailConfiguration")["smtpServer"]);
            AssertOk(Post("CommServ/EmailConfiguration/Action/Test", "{}"));
            // EmailServer is a second route onto the same SMTP settings. The reply carries
            // processinginstructioninfo with user 1 although the post did not send it, so the
            // server is expected to fill in the calling user.
            AssertOk(Post("EmailServer", "{\"smtpServer\":\"mail2.example.com\"}"));
            var smtp = Get("EmailServer");
            Assert.Equal("mail2.example.com", (string)smtp["smtpServer"]);
            Assert.Equal(1, (int)smtp["processinginstructioninfo"]["user"]["userId"]);
        }

        [Fact]
        public void CommServeHeldMessagesAreAnswered()
        {
            // These answers come only from messages held in the loaded data. The certificate list
            // is expected to be the same whether read by GET or asked for with operation 0 (ldap).
            Assert.Equal("cs01.example.com", (string)Get("CommServ/Certificates")["certificates"][0]["name"]);
            Assert.Equal("cs01.example.com", (string)Post("CommServ/Certificates", "{\"operation\":0}")["certificates"][0]["name"]);
            Assert.False((bool)Post("ManagedService", "{}")["isManagedService"]);
            Assert.Equal("ComplianceSearch", (string)Post("getComplianceSearchUrls")["urls"][0]["name"]);
        }

        [Fact]
        public void ActivityControlIsEnabledAndDisabled()
        {
            // Enabling option 4 is checked at index 2 and disabling option 2 at index 1. The
            // options are thus expected in an order where ids 2 and 4 sit one apart, not at id
            // minus one. An unknown id gives an error reply that names it in brackets.
            AssertOk(Post("/CommCell/ActivityControl/4/Action/Enable"));
            AssertOk(Post("/CommCell/ActivityControl/2/Action/Disable"));
            var options = Get("/CommCell/ActivityControl")["activityControlOptions"];
            Assert.True((bool)options[2]["enabled"]);
            Assert.False((bool)options[1]["enabled"]);
            AssertError(Post("/CommCell/ActivityControl/9/Action/Disable"), "[9]");
        }
    }
}
