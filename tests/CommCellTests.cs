using Microsoft.AspNetCore.Mvc.Testing;
using System;
using System.Linq;
using System.Net;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>What the CommServe tells of itself, and its global params.</summary>
    public class CommCellTests : Api
    {
        public CommCellTests(WebApplicationFactory<Program> factory) : base(factory) { }

        [Fact]
        public void TimeZoneIsThisMachines()
        {
            // The expected zone is the machine's own, not a stored value, so this holds on any
            // machine that runs it.
            Assert.Equal(TimeZoneInfo.Local.Id, (string)Get("CommServ/TimeZone")["timeZoneName"]);
        }

        [Fact]
        public void VersionAndCommCellInfoComeFromTheCommCell()
        {
            Assert.Equal(32, (int)Get("CommServ/Version")["servicePack"]);
            Assert.Equal("11.0.0", (string)Post("GetCSVersion")["name"]);
            Assert.Equal("cs01", (string)Get("CommServ")["commCellName"]);
            Assert.Equal(1, (int)Get("CommServ/OemId")["oemId"]);
            // The lower-case path must reach the same routes as the CommServ paths above, so
            // routes are expected to match whatever the case.
            Assert.Equal(0, (int)Get("commserv/appliancetype")["applianceType"]);
        }

        [Fact]
        public void NamedGlobalParamsAreRead()
        {
            Assert.Equal("https://docs.example.com/", (string)Get("DocumentationLink")["value"]);
            Assert.Equal("USD", (string)Post("GetDefaultCurrency")["value"]);
            Assert.Equal("8052", (string)Post("getWebServerClientProperty", "{\"name\":\"MQPort\"}")["value"]);
            // Two params are expected, with 2 before 1, so a change to the order in which the
            // handler lists them breaks this check.
            Assert.Equal(new[] { "2", "1" }, Get("Mobile/CommServ/Configurations")["globalParams"].AsArray().Select(p => (string)p["value"]));
        }

        [Fact]
        public void GlobalParamIsSetAndReadBack()
        {
            AssertOk(Post("setGlobalParam", "{\"name\":\"TestParam\",\"value\":\"on\"}"));
            Assert.Equal("on", (string)Get("GlobalParam/TestParam")["value"]);
            // setGlobalReportTags takes only a name and is expected to store it as the value of
            // the GlobalReportTags param. The leading slash on the next path resolves to the same
            // root as the other paths.
            AssertOk(Post("setGlobalReportTags", "{\"name\":\"finance\"}"));
            Assert.Equal("finance", (string)Post("/getGlobalParam", "{\"name\":\"GlobalReportTags\"}")["value"]);
            // An empty name is refused with an error reply and status 200, while a missing body
            // fails with 400 Bad Request.
            AssertError(Post("setGlobalParam", "{\"name\":\"\",\"value\":\"on\"}"), "empty");
            Post("setGlobalParam", null, HttpStatusCode.BadRequest);
        }

        [Fact]
        public void LocalesAreListed()
        {
            Assert.Equal(2, Get("/CommServ/locales")["locales"].AsArray().Count);
        }

        [Fact]
        public void AdditionalSettingsAreStoredKeyByKey()
        {
            AssertOk(Post("AdditionalSettings",
                "{\"registryKeys\":[{\"relativepath\":\"CommServDB.Console\",\"keyName\":\"theme\",\"value\":\"dark\"}]}"));
            // The key posted under CommServDB.Console is expected back as a console param looked
            // up by its keyName alone.
            Assert.Equal("dark", (string)Get("commserv/consoleParams?paramName=theme")["consoleParam"]["value"]);
            var keys = Get("AdvanceKeyInfo?relativePath=CommServDB")["keys"].AsArray();
            Assert.Equal(new[] { "sessionTimeoutMinutes", "theme" }, keys.Select(k => (string)k["keyName"]));
            // Three keys are expected, one more than the CommServDB keys above, so this count
            // changes if another test stores a new key.
            Assert.Equal(3, Post("CommServ/AdditionalSettings", "{}")["registryKeys"].AsArray().Count);
        }
    }
}
