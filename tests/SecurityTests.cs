/*
 * Checks the signed-in user's capabilities, the permission and schedule checks, unlocking of
 * locked accounts and the per-user setup step through the API. Calls go through the shared Get,
 * Post and Send helpers, and several tests read state back after changing it.
 */
using Microsoft.AspNetCore.Mvc.Testing;
using System.Linq;
using System.Net;
using System.Net.Http;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>The signed-in user's rights, and the users' accounts.</summary>
    public class SecurityTests : Api
    {
        public SecurityTests(WebApplicationFactory<Program> factory) : base(factory) { }

        [Fact]
        public void CapabilitiesAreTheUsersPermissions()
        {
            // The user-level list includes Agent Management while the CommCell-level list does
            // not, so the two endpoints must give different answers.
            Assert.Contains("Agent Management", Get("GetUserCapabilities")["capabilities"].AsArray().Select(c => (string)c));
            Assert.DoesNotContain("Agent Management", Post("GetUserCapabilitiesAtCommcell")["capabilities"].AsArray().Select(c => (string)c));
        }

        [Fact]
        public void PermissionAndScheduleChecks()
        {
            // entityType client with id 3 passes; entityType 3 with id 4 yields false, and leaving
            // entityType out gives 400.
            Assert.True((bool)Post("CheckPermissionAssocToEntity?permId=2&entityType=client&entityId=3"));
            Assert.False((bool)Post("CheckPermissionAssocToEntity?permId=2&entityType=3&entityId=4"));
            Post("CheckPermissionAssocToEntity?permId=2&entityId=3", null, HttpStatusCode.BadRequest);
            // Task 12 for user 5 with report 7 passes, while task 11 for user 5 without a report
            // fails.
            Assert.True((bool)Post("CheckScheduleSecurity?taskId=12&userId=5&reportId=7"));
            Assert.False((bool)Post("CheckScheduleSecurity?taskId=11&userId=5"));
        }

        [Fact]
        public void LockedAccountsAreUnlocked()
        {
            Assert.Equal(new[] { "jdoe", "asmith" }, Get("LockedAccounts")["lockedAccounts"].AsArray().Select(u => (string)u["userName"]));
            // Unlocking jdoe removes only that entry and keeps the rest in order; an unknown name
            // comes back in the error message.
            AssertOk(Send(HttpMethod.Put, "LockedAccounts", "{\"lockedAccounts\":[{\"userName\":\"jdoe\"}]}"));
            Assert.Equal(new[] { "asmith" }, Get("LockedAccounts")["lockedAccounts"].AsArray().Select(u => (string)u["userName"]));
            AssertError(Send(HttpMethod.Put, "LockedAccounts", "{\"lockedAccounts\":[{\"userName\":\"nobody\"}]}"), "nobody");
        }

        [Fact]
        public void VsaSetupStepIsSetAndRead()
        {
            // Step is sent and read back as a string; an empty object gives 400, and an unknown
            // user id appears in the error.
            AssertOk(Post("/User/5/vsaSetupStep", "{\"Step\":\"4\"}"));
            Assert.Equal("4", (string)Get("/User/5/vsaSetupStep")["Step"]);
            Post("/User/5/vsaSetupStep", "{}", HttpStatusCode.BadRequest);
            AssertError(Post("/User/99/vsaSetupStep", "{\"Step\":\"1\"}"), "99");
        }
    }
}
