/*
 * Serves CommServe data for the REST API from the JSON that CommServRef holds, and forwards SMTP
 * changes as a message that expects a GenericResp. Program registers it as a singleton behind the
 * interface.
 */
using System.Linq;
using System.Text.Json.Nodes;
using static AppMsg;

namespace GALLANIX.WebServer.Services
{
    public interface ICommServeRESTApiDBContext
    {
        object GetCommcellInfo();
        object GetCSApplianceType(int userId);
        string GetAdvanceClientSettings(int clientId, string keyName, string relativePath);
        object AppSetEmailConfigDetails(SetSMTPInfo smtpInfo);
    }

    /// <summary>Reads the CommServe's database through the CommServe.</summary>
    public class CommServeRESTApiDBContext : ICommServeRESTApiDBContext
    {
        /// <summary>
        /// Returns a deep copy, so a caller that changes the result leaves commCell untouched.
        /// </summary>
        public object GetCommcellInfo() => CommServRef.Data["commCell"].DeepClone();

        public object GetCSApplianceType(int userId) =>
            new { applianceType = (int)CommServRef.Data["commCell"]["applianceType"] };

        /// <summary>The value of additional setting [keyName] under [relativePath]; every one is the CommServe client's.</summary>
        public string GetAdvanceClientSettings(int clientId, string keyName, string relativePath)
        {
            // Both the relative path and the key name must match exactly, case included; with no
            // match, or no value on the match, the result is null.
            JsonNode key = CommServRef.Table("additionalSettings").FirstOrDefault(k =>
                (string)k["relativepath"] == relativePath && (string)k["keyName"] == keyName);
            return (string)key?["value"];
        }

        public object AppSetEmailConfigDetails(SetSMTPInfo smtpInfo) => CommServRef.Send(smtpInfo, typeof(EVGuiMsg.GenericResp));
    }
}
