using Microsoft.AspNetCore.Mvc.Testing;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.Json.Nodes;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>Finding the CommCell's entities, clients and folders.</summary>
    public class EntityTests : Api
    {
        public EntityTests(WebApplicationFactory<Program> factory) : base(factory) { }

        /// <summary>
        /// Collects the member [name] of each item of a JSON array, in array order, so the checks
        /// below also fix the order of the results.
        /// </summary>
        private static string[] Names(JsonNode list, string name = "name") => list.AsArray().Select(e => (string)e[name]).ToArray();

        [Fact]
        public void EntitiesAreSearchedByNameTypeAndPage()
        {
            // The name S0 matches three entities, ignoring case. With pageSize 2, page 1 holds
            // only the third, so pages are expected to count from zero.
            var found = Get("Entities/Search?name=S0&pageSize=2&pageNum=1");
            Assert.Equal(3, (int)found["totalCount"]);
            Assert.Equal(new[] { "cs01 CommCell" }, Names(found["entities"]));
            // exactMatch keeps cs01 but not cs01 CommCell, and entityType=client drops the
            // CommCell entity.
            Assert.Equal(new[] { "cs01" }, Names(Get("Entities/Search?name=cs01&exactMatch=1")["entities"]));
            Assert.Equal(new[] { "cs01" }, Names(Get("Entities/Search?name=cs01&entityType=client")["entities"]));
            // Exists answers a bare JSON true or false, so the reply node itself is cast to bool.
            Assert.True((bool)Get("CommServ/Entity/Exists?typeId=client&name=fs01"));
            Assert.False((bool)Get("CommServ/Entity/Exists?typeId=commcell&name=fs01"));
        }

        [Fact]
        public void EntitySearchNeedsAName()
        {
            // A missing name and an empty one get different messages, and a list without a user
            // named by userGUID or userId is refused, each with 400.
            AssertError(Get("Entities/Search", HttpStatusCode.BadRequest), "[name] is missing");
            AssertError(Get("Entities/Search?name=", HttpStatusCode.BadRequest), "Value is Empty");
            AssertError(Get("Entities", HttpStatusCode.BadRequest), "userGUID/userId");
        }

        [Fact]
        public void EnumNamesAreWrittenWhenAsked()
        {
            // With the EnumNames header, enums are written by name. With Accept set to JSON the
            // reply is JSON; without it, the reply is XML with the enum as an attribute.
            var request = new HttpRequestMessage(HttpMethod.Get, "Entities/Search?name=fs01");
            request.Headers.Add("EnumNames", "1");
            request.Headers.Add("Accept", "application/json");
            Assert.Equal("client", (string)JsonNode.Parse(Client.SendAsync(request).Result.Content.ReadAsStringAsync().Result)["entities"][0]["entityType"]);
            request = new HttpRequestMessage(HttpMethod.Get, "Entities/Search?name=fs01");
            request.Headers.Add("EnumNames", "1");
            Assert.Contains("entityType=\"client\"", Client.SendAsync(request).Result.Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void UsersSearchListIsPaged()
        {
            // A user search that finds nothing gives an empty body, which Read turns into null,
            // while a missing body gives 400.
            Assert.Null(Post("Entities/Search", "{\"userId\":5}"));
            // entityType=3 is client. Three clients are expected for this user, and page 1 of size
            // 2 holds only sp02, the third.
            var page = Get("Entities?userGUID=2A7B9C1D-3E4F-4A5B-9C6D-7E8F9A0B1C2D&entityType=3&pageSize=2&pageNum=1");
            Assert.Equal(3, (int)page["totalCount"]);
            Assert.Equal(new[] { "sp02" }, Names(page["entities"]));
            Post("Entities/Search", null, HttpStatusCode.BadRequest);
        }

        [Fact]
        public void CustomEntitiesAreKeptByType()
        {
            // A second create with the same entityType is refused. PUT replaces the stored
            // members, so rows goes from 4 to 6. After deletion the GET gives 404 and a second
            // delete gives an error reply.
            AssertOk(Post("CustomEntity", "{\"entityType\":\"Rack\",\"rows\":4}"));
            AssertError(Post("CustomEntity", "{\"entityType\":\"Rack\"}"), "already exists");
            AssertOk(Send(HttpMethod.Put, "CustomEntity", "{\"entityType\":\"Rack\",\"rows\":6}"));
            Assert.Equal(6, (int)Get("CustomEntity/Rack")["rows"]);
            AssertOk(Send(HttpMethod.Delete, "CustomEntity/Rack"));
            Get("CustomEntity/Rack", HttpStatusCode.NotFound);
            AssertError(Send(HttpMethod.Delete, "CustomEntity/Rack"), "does not exist");
        }

        [Fact]
        public void ClientsAreFilteredByPackageAndRole()
        {
            Assert.Equal(3, Get("CommServ/InternetOptions/ProxyClientList")["clients"].AsArray().Count);
            // packageId 702 keeps only fs01. These lists name clients by clientName, not name.
            Assert.Equal(new[] { "fs01" }, Names(Get("CommServ/ProxyClients?packageId=702")["clients"], "clientName"));
            Assert.Equal(new[] { "fs01", "sp02" }, Names(Get("SharePoint/Pseudo/MemberServers")["clients"], "clientName"));
            Assert.Equal(2, Get("CommServ/DataInterfacePairs/HostInterfaces?hostId=fs01")["interfaces"].AsArray().Count);
            Assert.Equal("tcp://fs01.example.com:8052", (string)Get("/MQ/ConnectString?clientId=3")["connectString"]);
        }

        [Fact]
        public void GeoLocationsAreInTheBox()
        {
            // In the first box strIndex=1 leaves only sp02. The second box reaches further west,
            // and strRows=1 leaves one client, cs01.
            Assert.Equal(new[] { "sp02" }, Names(Get("GeoLocations?strMinLat=0&strMaxLat=60&strMinLon=-10&strMaxLon=10&strIndex=1")["clients"], "clientName"));
            Assert.Equal(new[] { "cs01" }, Names(Get("GeoLocations?strMinLat=0&strMaxLat=60&strMinLon=-80&strMaxLon=10&strRows=1")["clients"], "clientName"));
        }

        [Fact]
        public void AlarmTemplatesAreFiltered()
        {
            // ccGroupId 5 gives two templates in this order, while commcellID 2 with isPublic 1
            // gives one.
            Assert.Equal(new[] { "Disk Space Low", "Client Offline" }, Names(Get("Alarms/Templates?ccGroupId=5")["alarms"]));
            Assert.Equal(new[] { "Job Failed" }, Names(Get("Alarms/Templates?commcellID=2&isPublic=1")["alarms"]));
        }

        [Fact]
        public void ArchiveFileValidity()
        {
            // These replies are bare True or False text, not JSON, so they are read as strings.
            // Archive 1002 counts as valid only when tape-only data is allowed, and 1003 does not
            // count as valid even then.
            Assert.Equal("False", Client.GetStringAsync("/isArchiveFileValid?id=1002").Result);
            Assert.Equal("True", Client.GetStringAsync("/isArchiveFileValid?id=1002&ConsiderTapeOnlyDataAsValid=true").Result);
            Assert.Equal("False", Client.GetStringAsync("/isArchiveFileValid?id=1003&ConsiderTapeOnlyDataAsValid=true").Result);
        }

        [Fact]
        public void FoldersOfATypeAndTheirEntities()
        {
            // Client folders are expected in this order, and folder 10 is expected to hold the
            // entities cs01 and fs01.
            Assert.Equal(new[] { "Servers", "SharePoint" }, Names(Get("folders?type=client")["folders"]));
            Assert.Equal(new[] { "cs01", "fs01" }, Names(Get("/folders/10/associations")["entities"]));
        }
    }
}
