// Stand-in for the CommServe's message library: the request and response messages that the web
// server exchanges with the CommServe. Only the members the web server reads or writes are declared;
// every message keeps the other members its sender gave it, so they reach the CommServe and back.
using System.Collections.Generic;
using System.Text.Json.Serialization;

public class Message
{
    [JsonExtensionData]
    public Dictionary<string, object> extra { get; set; }
}

public static class CvEntitiesMsg
{
    public enum EntityType { commcell = 1, client = 3 }

    public class UserEntity : Message { public int userId; public string userName; public string userGUID; }
    public class CommCellEntity : Message { public string csGUID; public int commCellId; public EntityType _type_; }
    public class ClientEntity : Message { public int clientId; public string clientName; }
    public class GenericEntity : Message { public int entityType; public int entityId; }
    public class NameValue : Message { public string name; public string value; }
}

public static class AppMsg
{
    public enum UrlConvertionFlag { longToShort = 0, shortToLong = 1 }

    public class IdName : Message { public int id; public string name; }
    public class ArgNameValue : Message { public string name; public string value; }
    public class ProcessingInstructionInfo : Message { public CvEntitiesMsg.UserEntity user; }
    public class GetSMTPInfoReq : Message { }
    public class SetSMTPInfo : Message { public ProcessingInstructionInfo processinginstructioninfo; }
    public class SendTestMailReq : Message { }
    public class GetSNMPV3ConfigReq : Message { }
    public class SetSNMPV3ConfigReq : Message { }
    public class GetJobManagementSettingsRequest : Message { }
    public class SetJobManagementSettingsRequest : Message { }
    public class GetWebServerConfigReq : Message { }
    public class SetWebServerConfigReq : Message { }
    public class GetAuditTrailInfoRequest : Message { }
    public class SetAuditTrailInfoRequest : Message { }
    public class GetCustomCalendarInfoRequest : Message { }
    public class SetCustomCalendarInfoRequest : Message { }
    public class SetMonitoredNodesFailoverReq : Message { }
    public class GetAdvanceKeyInfoReq : Message { public string relativePath; public bool adminConsole; }
    public class SetAdditionalSettingsRequest : Message { }
    public class SetAdditionalSettingsResponse : Message { public int errorCode; public string errorMessage; }
}

public static class ApiMsg
{
    public class GenericResp : Message { public int errorCode; public string errorMessage; }
    public class ManagedCallerReq : Message { }
    public class CustomEntity : Message { public string entityType; }
    public class UnlockAccountsReq : Message { public List<CvEntitiesMsg.UserEntity> lockedAccounts; }
    public class GetGlobalParamsRequest : Message { public List<string> globalParamsRequestList; }
    public class GetAdditionalSettingsRequest : Message { public CvEntitiesMsg.GenericEntity entity; }
    public class ConsoleParamsRes : Message { public CvEntitiesMsg.NameValue consoleParam; }
    public class GlobalEntity : Message { public int id; public string name; public CvEntitiesMsg.EntityType entityType; }
    public class GlobalEntitySearchResp : Message { public int totalCount; public List<GlobalEntity> entities; }
}

public static class GuiJRMsg
{
    public enum BackupLevel { unknown_backup, full_backup, synth_full_backup }
}

public static class EVGuiMsg
{
    public class GenericResp : Message { public int errorCode; public string errorMessage; }
    public class IdName : Message { public uint id; public string name; }
    public class UpdateLicenseInfo : Message { public string localPathOfLicenseFile; }
    public class FetchLicenseReq : Message { public int commCellId; public string guid; }
    public class FetchLicenseResp : Message { public GenericResp errorResp; public string content; }
    public class GetCommserveSoftwareCacheDetailsReq : Message { }
    public class SetCommserveSoftwareCacheDetailsReq : Message { }
    public class GetUpdateAgentInfoReq : Message { }
    public class GetUpdateAgentInfoRsp : Message { }
    public class SetUpdateAgentInfoReq : Message { }
    public class ArchPipeLineInfo : Message { public IdName client1; public IdName client2; public int srcGroupId; public int destGroupId; }
    public class GetArchPipeLineListForClientReq : Message { public ulong clientId; }
    public class GetArchPipeLineListForClientPairReq : Message { public ArchPipeLineInfo pair; }
    public class GetArchPipeLineListForClientResp : Message { }
    public class SetArchPipeLineListForClientReq : Message { }
    public class GetHostInterfacesReq : Message { public CvEntitiesMsg.ClientEntity client; }
    public class ReportSettingReq : Message { }
    public class GetCommServeSurveyConfigurationReq : Message { public bool isPrivateCloud; public CvEntitiesMsg.CommCellEntity commCell; }
    public class GetCommServeSurveyConfigurationResp : Message { }
    public class SetCommServeSurveyConfigurationReq : Message { }
    public class GetFTPServicePackInfoReq : Message { public string RelName; }
    public class SetProxyClientReq : Message { }
}

public static class CVGuiMsg
{
    public class GenericResp : Message { public int errorCode; public string errorMessage; }
}

public static class TMMsgMsg
{
    public class CommcellDRBackupReq : Message { public GuiJRMsg.BackupLevel backupType; }
    public class CreateTaskReq : Message { }
    public class GetBlackListClientReq : Message { }
    public class GetBlackListClientResp : Message { }
    public class SetBlackListClientReq : Message { }
    public class LicenseUsageInfoReq : Message { }
    public class SetMetallicEulaInfoReq : Message { public string IPAddress; }
}

public static class DM2ContentIndexingMsg
{
    public class SetEULAFlagRequest : Message { }
    public class UploadFileResp : Message { public int errorCode; public string errorMessage; }
}

public static class GuiServerMsg
{
    public enum Operation { ldap }

    public class CertificateReq : Message { public Operation operation; }
}
