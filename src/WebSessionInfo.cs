// Stand-in for the web server's sign-in session: there is no sign-in service here, so every
// request is taken as the CommServe's first user (users[0] of CommServ.json, the admin), locale 0.
using Microsoft.AspNetCore.Http;
using System;
using System.Text.Json.Nodes;
using static CvEntitiesMsg;

namespace CVWebControllerCommserveStandard
{
    public static class WebSessionInfo
    {
        internal static IHttpContextAccessor HttpContextAccessor { get; set; }

        public static int LocaleId => 0;

        public static string ClientIP => HttpContextAccessor.HttpContext?.Connection.RemoteIpAddress?.ToString();

        public static void GetLoggedInUserInfo(out UserEntity user)
        {
            JsonNode row = CommServRef.Table("users")[0];
            user = new UserEntity()
            {
                userId = (int)row["userId"],
                userName = (string)row["userName"],
                userGUID = (string)row["userGUID"]
            };
        }

        public static void GetLoggedInUserInfo(out Guid userGuid, out int userId, out string userName)
        {
            GetLoggedInUserInfo(out UserEntity user);
            userGuid = Guid.Parse(user.userGUID);
            userId = user.userId;
            userName = user.userName;
        }
    }
}
