/*
 * Base class for the web server tests. Through xUnit's class fixture each test class gets one
 * WebApplicationFactory, so the web server is built once per class, and each test's HttpClient
 * calls it in memory. The helpers block on each call with Result, check the status code and parse
 * the body as JSON, giving null for an empty body. AssertOk and AssertError then check the
 * errorCode and errorMessage members of the reply.
 */
using Microsoft.AspNetCore.Mvc.Testing;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.Json.Nodes;
using Xunit;

// The tests share the one in-memory CommServe, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BackEnd.Tests
{
    /// <summary>Calls the web server over HTTP and reads its JSON answers.</summary>
    public abstract class Api : IClassFixture<WebApplicationFactory<Program>>
    {
        protected readonly HttpClient Client;

        protected Api(WebApplicationFactory<Program> factory)
        {
            Client = factory.CreateClient();
        }

        protected JsonNode Get(string path, HttpStatusCode status = HttpStatusCode.OK) =>
            Read(Client.GetAsync(path).Result, status);

        /// <summary>
        /// Content is always set: a null json sends an empty body typed application/json, which the
        /// tests use to get 400 Bad Request from handlers that need a body.
        /// </summary>
        protected JsonNode Send(HttpMethod method, string path, string json = null, HttpStatusCode status = HttpStatusCode.OK) =>
            Read(Client.SendAsync(new HttpRequestMessage(method, path)
            {
                Content = new StringContent(json ?? "", Encoding.UTF8, "application/json")
            }).Result, status);

        protected JsonNode Post(string path, string json = null, HttpStatusCode status = HttpStatusCode.OK) =>
            Send(HttpMethod.Post, path, json, status);

        private static JsonNode Read(HttpResponseMessage response, HttpStatusCode status)
        {
            string body = response.Content.ReadAsStringAsync().Result;
            // The body is put in the failure message, so a wrong status shows the server's error
            // text.
            Assert.True(status == response.StatusCode, response.StatusCode + ": " + body);
            return body == "" ? null : JsonNode.Parse(body);
        }

        protected static void AssertOk(JsonNode reply) => Assert.Equal(0, (int)reply["errorCode"]);

        protected static void AssertError(JsonNode reply, string message) =>
            Assert.Contains(message, (string)reply["errorMessage"]);
    }
}
