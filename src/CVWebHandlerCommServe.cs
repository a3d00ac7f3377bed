/*
 * Answers the web server's CommServe requests in two ways: some forward the request message to
 * CommServRef.Send, and others read or edit the JSON tables and topics that CommServRef exposes.
 * Rows are found through Table and Rows. Edits to a row, such as user["locked"], are made by
 * assignment with no Store call after them, while topic objects such as CustomEntity and ShortUrls
 * are edited and then written back with CommServRef.Store. A lookup that misses either returns a
 * GenericResp with errorCode 1 or throws a 404 HandlerException, which the middleware in Program
 * sends as the response. Permission checks take the user from WebSessionInfo.
 */
using CVWebControllerCommserveStandard;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.Json;
using System.Text.Json.Nodes;
using static CvEntitiesMsg;
using static ApiMsg;

namespace GALLANIX.WebServer.Handlers
{
    /// <summary>
    /// Serves the web server's CommServe requests: sends them to the CommServe, or reads and changes
    /// the CommServe's tables.
    /// </summary>
    public class CVWebHandlerCommServe
    {
        /// <summary>
        /// Reads the commCell node on every access; the casts applied to it throw when a key is
        /// missing or holds another JSON type.
        /// </summary>
        private static JsonNode CommCell => CommServRef.Data["commCell"];

        /// <summary>
        /// The capability and permission checks below filter by this id rather than by any userId
        /// argument.
        /// </summary>
        private static int LoggedInUserId
        {
            get
            {
                WebSessionInfo.GetLoggedInUserInfo(out UserEntity user);
                return user.userId;
            }
        }

        private static JsonArray Table(string name) => CommServRef.Table(name);

        /// <summary>
        /// Materialises the matches into a List, so the caller gets the rows found at call time.
        /// </summary>
        private static List<JsonNode> Rows(string table, Func<JsonNode, bool> where) => Table(table).Where(where).ToList();

        /// <summary>
        /// Wraps the value of global parameter [name] in a NameValue, so the answer carries the
        /// name beside its value.
        /// </summary>
        private static NameValue Param(string name) =>
            new NameValue() { name = name, value = CommServRef.GetGlobalParam(name, "CVWebHandlerCommServe") };

        private static EVGuiMsg.GenericResp Success() => new EVGuiMsg.GenericResp() { errorCode = 0 };

        /// <summary>
        /// errorCode 1 marks any failure and the message carries the detail; the HTTP status is
        /// left at whatever the caller returns.
        /// </summary>
        private static EVGuiMsg.GenericResp Error(string message) => new EVGuiMsg.GenericResp() { errorCode = 1, errorMessage = message };

        /// <summary>
        /// Only builds the exception; callers throw it, often through ?? throw. For example,
        /// NotFound("Client", 7) reads "Client [7] does not exist." with status 404.
        /// </summary>
        private static HandlerException NotFound(string what, object id) =>
            new HandlerException(HttpStatusCode.NotFound, string.Format("{0} [{1}] does not exist.", what, id));

        /// <summary>True when [value] is 0 (any) or [row]'s [column] holds it.</summary>
        private static bool Matches(JsonNode row, string column, int value) => value == 0 || (int)row[column] == value;

        public object getManagedResp(ManagedCallerReq req) => CommServRef.Send(req);

        /// <summary>
        /// The current time is formatted with the round-trip "o" pattern, so it includes the
        /// server's UTC offset.
        /// </summary>
        public object GetTimeZone() => new { timeZoneName = TimeZoneInfo.Local.Id, currentTime = DateTimeOffset.Now.ToString("o") };

        public object GetBrowsePathVersionInfo() => new { version = (string)CommCell["version"], servicePack = (int)CommCell["servicePack"] };

        /// <summary>
        /// Fills the caller's IdName and returns that same object: the id carries the service pack
        /// and the name carries the version.
        /// </summary>
        public object GetCSVersion(EVGuiMsg.IdName idName)
        {
            idName.id = (uint)CommCell["servicePack"];
            idName.name = (string)CommCell["version"];
            return idName;
        }

        public object GetOemId() => new { oemId = (int)CommCell["oemId"] };

        public object GetDocLink() => Param("DocumentationLink");

        public object GetfeedbackURL() => Param("FeedbackURL");

        public object GetDefaultCurrency() => Param("DefaultCurrency");

        public object getUserRegistrationFlag() => Param("UserRegistrationFlag");

        public object GetGlobalParam(string name) => Param(name);

        public object GetGlobalParam(AppMsg.IdName req) => Param(req.name);

        public object GetWSClientProperty(AppMsg.IdName req) => Param(req.name);

        /// <summary>
        /// A null list gives an empty globalParams. Each name is looked up separately, in request
        /// order and with duplicates kept.
        /// </summary>
        public object GetGlobalParams(GetGlobalParamsRequest req, int userId, int localeId) =>
            new { globalParams = (req.globalParamsRequestList ?? new List<string>()).Select(Param).ToList() };

        public object SetGlobalParam(AppMsg.ArgNameValue req)
        {
            // Whitespace-only names are refused as well as empty ones, before anything is stored;
            // the value itself is not checked.
            if (string.IsNullOrWhiteSpace(req.name))
            {
                return Error("Global param name is empty.");
            }
            CommServRef.SetGlobalParam(req.name, req.value);
            return Success();
        }

        /// <summary>
        /// The tag text from req.name becomes the value of the GlobalReportTags parameter.
        /// </summary>
        public object SetGlobalReportTags(AppMsg.IdName req) =>
            SetGlobalParam(new AppMsg.ArgNameValue() { name = "GlobalReportTags", value = req.name });

        public object GetAppLicenses() => CommServRef.Topic("ApplicationLicenses");

        public object GetLicenseAndRegistrationInfo(int userId) => new
        {
            commCellId = (int)CommCell["commCellId"],
            commCellName = (string)CommCell["commCellName"],
            csGUID = (string)CommCell["csGUID"],
            licenses = GetAppLicenses()
        };

        public object GetLicenseUsageInfo(TMMsgMsg.LicenseUsageInfoReq req) => CommServRef.Send(req);

        public EVGuiMsg.GenericResp UpdateLicense(EVGuiMsg.UpdateLicenseInfo req) =>
            (EVGuiMsg.GenericResp)CommServRef.Send(req, typeof(EVGuiMsg.GenericResp));

        public object UpdateMetallicEulaInfo(TMMsgMsg.SetMetallicEulaInfoReq req) => CommServRef.Send(req);

        public object SetEULAFlag(DM2ContentIndexingMsg.SetEULAFlagRequest req) => CommServRef.Send(req);

        public object GetComplSearchUrls() => CommServRef.Topic("ComplianceSearchUrls");

        /// <summary>
        /// Returns the distinct permission names of securityAssociations rows for the logged-in
        /// user that also pass [where]; a permission granted on several entities appears once.
        /// </summary>
        private static object Capabilities(Func<JsonNode, bool> where)
        {
            int userId = LoggedInUserId;
            return new
            {
                capabilities = Table("securityAssociations").Where(a => (int)a["userId"] == userId && where(a))
                    .Select(a => (string)a["permissionName"]).Distinct().ToList()
            };
        }

        public object GetUserCapabilities() => Capabilities(a => true);

        /// <summary>
        /// Compares each row's numeric entityType with the enum's value, keeping only grants made
        /// at commcell level.
        /// </summary>
        public object GetUserCapabilitiesAtCommcell() => Capabilities(a => (int)a["entityType"] == (int)EntityType.commcell);

        public object CheckPermissionAssocToEntity(int permId, EntityType entityType, int entityId)
        {
            int userId = LoggedInUserId;
            // True only for an exact match on user, permission, entity type and entity id; a grant
            // on any other entity does not count.
            return Table("securityAssociations").Any(a => (int)a["userId"] == userId && (int)a["permissionId"] == permId
                && (int)a["entityType"] == (int)entityType && (int)a["entityId"] == entityId);
        }

        /// <summary>
        /// This check uses the userId argument: the schedule must match both ids and also list that
        /// user in its userIds array.
        /// </summary>
        public object CheckScheduleSecurity(int taskId, int userId, int reportId) =>
            Table("schedules").Any(s => (int)s["taskId"] == taskId && (int)s["reportId"] == reportId
                && s["userIds"].AsArray().Any(u => (int)u == userId));

        public object GetLockedAccounts() => new
        {
            lockedAccounts = Table("users").Where(u => (bool)u["locked"])
                .Select(u => new UserEntity() { userId = (int)u["userId"], userName = (string)u["userName"] }).ToList()
        };

        public object UnlockAccounts(UnlockAccountsReq request)
        {
            // A null list unlocks nothing and reports success. Processing stops at the first
            // account that is not found; accounts before it stay unlocked and later ones are not
            // touched.
            foreach (UserEntity account in request.lockedAccounts ?? new List<UserEntity>())
            {
                // An account matches by id or by name, so an entry with only userName set still
                // finds its row.
                JsonNode user = Table("users").FirstOrDefault(u => (int)u["userId"] == account.userId
                    || (string)u["userName"] == account.userName);
                if (user == null)
                {
                    return Error(string.Format("User [{0}] does not exist.", account.userName ?? account.userId.ToString()));
                }
                user["locked"] = false;
            }
            return Success();
        }

        public object GetFailoverConfigDetails(bool getAlertInfo, bool getFailoverNodesInfo, bool getMonitoredClientsInfo,
            bool getMiscSettings, bool getScheduleDetails, bool getNetworkDetails, bool getMonitoringNodesInfo)
        {
            // Sections whose flag is false are removed from the topic object before it is
            // returned. For example, with only getAlertInfo true, alertInfo and any keys outside
            // these seven remain.
            JsonObject config = CommServRef.Topic("MonitoredNodesFailover");
            var sections = new Dictionary<string, bool>()
            {
                ["alertInfo"] = getAlertInfo,
                ["failoverNodesInfo"] = getFailoverNodesInfo,
                ["monitoredClientsInfo"] = getMonitoredClientsInfo,
                ["miscSettings"] = getMiscSettings,
                ["scheduleDetails"] = getScheduleDetails,
                ["networkDetails"] = getNetworkDetails,
                ["monitoringNodesInfo"] = getMonitoringNodesInfo
            };
            foreach (var section in sections.Where(s => !s.Value))
            {
                config.Remove(section.Key);
            }
            return config;
        }

        public object SetFailoverConfigDetails(AppMsg.SetMonitoredNodesFailoverReq request) => CommServRef.Send(request);

        public object CreateCustomEntity(CustomEntity request) => StoreCustomEntity(request, false);

        public object UpdateCustomEntity(CustomEntity request) => StoreCustomEntity(request, true);

        /// <summary>Keeps [entity] under its type, which must already be kept when [update] and not else.</summary>
        private static object StoreCustomEntity(CustomEntity entity, bool update)
        {
            JsonObject entities = CommServRef.Topic("CustomEntity");
            // ContainsKey must differ from update, so a create fails when the type exists and an
            // update fails when it does not. For example, creating an existing type returns
            // "Custom entity [x] already exists."
            if (entities.ContainsKey(entity.entityType) != update)
            {
                return Error(string.Format("Custom entity [{0}] {1}.", entity.entityType, update ? "does not exist" : "already exists"));
            }
            // The whole entity is serialised with CommServRef's JSON options and replaces any
            // earlier value under its type; the topic is then stored back.
            entities[entity.entityType] = JsonSerializer.SerializeToNode(entity, CommServRef.JsonOptions);
            CommServRef.Store("CustomEntity", entities);
            return Success();
        }

        public object DeleteCustomEntity(string entityType)
        {
            JsonObject entities = CommServRef.Topic("CustomEntity");
            // Remove reports whether the key was present, so a missing type is answered with an
            // error and nothing is stored.
            if (!entities.Remove(entityType))
            {
                return Error(string.Format("Custom entity [{0}] does not exist.", entityType));
            }
            CommServRef.Store("CustomEntity", entities);
            return Success();
        }

        /// <summary>
        /// A missing type throws a 404 HandlerException rather than returning an error GenericResp
        /// as the other custom-entity methods do.
        /// </summary>
        public object GetCustomEntity(string entityType) =>
            CommServRef.Topic("CustomEntity")[entityType] ?? throw NotFound("Custom entity", entityType);

        public object GetClientListForProxy() => new { clients = Table("clients") };

        /// <summary>
        /// packageId 0 returns every client; otherwise a client is kept when its packages array
        /// holds that id.
        /// </summary>
        public object GetProxyClientListByPackageId(int packageId) =>
            new { clients = Rows("clients", c => packageId == 0 || c["packages"].AsArray().Any(p => (int)p == packageId)) };

        public object GetSPMemberServers() => new { clients = Rows("clients", c => (bool)c["isSharePointMemberServer"]) };

        /// <summary>
        /// Bounds are inclusive, and index skips that many matches. rows 0 means no limit, so index
        /// 20 and rows 10 give matches 21 to 30.
        /// </summary>
        public object GetGeoLocations(int userId, int minLat, int maxLat, int minLon, int maxLon, int index, int rows) => new
        {
            clients = Rows("clients", c => (double)c["latitude"] >= minLat && (double)c["latitude"] <= maxLat
                    && (double)c["longitude"] >= minLon && (double)c["longitude"] <= maxLon)
                .Skip(index).Take(rows == 0 ? int.MaxValue : rows).ToList()
        };

        public object GetHostInterfaces(EVGuiMsg.GetHostInterfacesReq req, int userId, int localeId)
        {
            // A client matches by id or by name. When none matches, the 404 names the client by
            // clientName, or by clientId when no name was given.
            JsonNode client = Table("clients").FirstOrDefault(c => (int)c["clientId"] == req.client.clientId
                || (string)c["clientName"] == req.client.clientName);
            return new { interfaces = (client ?? throw NotFound("Client", req.client.clientName ?? req.client.clientId.ToString()))["interfaces"] };
        }

        public object GetMQConnectstring(int clientId)
        {
            JsonNode client = Table("clients").FirstOrDefault(c => (int)c["clientId"] == clientId) ?? throw NotFound("Client", clientId);
            return new { connectString = string.Format("tcp://{0}:{1}", client["hostName"], CommServRef.GetGlobalParam("MQPort", "GetMQConnectstring")) };
        }

        public void CreateSearchEntities(UserEntity userData)
        {
            // The user's searchList becomes a deep copy of the whole entities table, so later
            // changes to entities do not reach it. GetEntitiesList pages through this copy.
            JsonNode user = FindUser(userData.userGUID, userData.userId);
            user["searchList"] = Table("entities").DeepClone();
        }

        public GlobalEntitySearchResp GetEntities(string name, string entityType, int pageNum, int pageSize, int detailedProperty,
            CommCellEntity commcell, int userId, int exactMatch, int isMultiCommcellSearch)
        {
            // exactMatch 1 compares whole names ignoring case. Any other value matches names that
            // contain [name], so "srv" finds "FileSrv01". Page then filters by type and pages the
            // result.
            return Page(Table("entities").Where(e => exactMatch == 1
                ? string.Equals((string)e["name"], name, StringComparison.OrdinalIgnoreCase)
                : ((string)e["name"]).Contains(name, StringComparison.OrdinalIgnoreCase)), entityType, pageNum, pageSize);
        }

        public GlobalEntitySearchResp GetEntitiesList(string entityType, int pageNum, int pageSize, int detailedProperty,
            CommCellEntity commcell, string userGUID, int userId)
        {
            // A user with no searchList yet, before CreateSearchEntities has run for them, gets an
            // empty page rather than an error.
            return Page(FindUser(userGUID, userId)["searchList"]?.AsArray() ?? new JsonArray(), entityType, pageNum, pageSize);
        }

        /// <summary>
        /// A row matches on GUID or on id, and the first match in table order wins. No match gives
        /// a 404 named by the GUID, or by the id when the GUID is null.
        /// </summary>
        private static JsonNode FindUser(string userGUID, int userId) =>
            Table("users").FirstOrDefault(u => (string)u["userGUID"] == userGUID || (int)u["userId"] == userId)
            ?? throw NotFound("User", userGUID ?? userId.ToString());

        /// <summary>Page [pageNum] (from 0) of [entities] of type [entityType] (any when empty).</summary>
        private static GlobalEntitySearchResp Page(IEnumerable<JsonNode> entities, string entityType, int pageNum, int pageSize)
        {
            // entityType is parsed by enum name or number, ignoring case, for each row compared.
            // An empty string keeps every type, and a value that parses to no member throws
            // ArgumentException.
            List<GlobalEntity> found = entities
                .Select(e => new GlobalEntity() { id = (int)e["id"], name = (string)e["name"], entityType = (EntityType)(int)e["type"] })
                .Where(e => entityType == "" || e.entityType == Enum.Parse<EntityType>(entityType, true)).ToList();
            // totalCount counts every match before paging. The page starts at pageNum * pageSize,
            // so page 2 of size 25 returns matches 51 to 75.
            return new GlobalEntitySearchResp()
            {
                totalCount = found.Count,
                entities = found.Skip(pageNum * pageSize).Take(pageSize).ToList()
            };
        }

        /// <summary>
        /// The name comparison ignores case, so "Server1" and "SERVER1" of the same type count as
        /// the same entity.
        /// </summary>
        public object IsEntityExists(int type, string name) =>
            Table("entities").Any(e => (int)e["type"] == type && string.Equals((string)e["name"], name, StringComparison.OrdinalIgnoreCase));

        public object ProcessRequestForCertificateOperations(GuiServerMsg.CertificateReq req, int userId, int localeId) => CommServRef.Send(req);

        /// <summary>Gets or sets the SMTP configuration, or checks that a test mail can go out.</summary>
        public object ProcessRequestForEmailConfiguration(Message req, int userId, int localeId)
        {
            // A test-mail request is answered here: success only means that the SMTPInfo topic has
            // a non-empty smtpServer.
            if (req is AppMsg.SendTestMailReq)
            {
                return string.IsNullOrEmpty((string)CommServRef.Topic("SMTPInfo")["smtpServer"])
                    ? Error("No SMTP server is configured.") : Success();
            }
            return CommServRef.Send(req);
        }

        public object GetEmailServerDetails() => CommServRef.Send(new AppMsg.GetSMTPInfoReq());

        public object ProcessRequestForSNMPV3Configuration(Message req, int userId, int localeId) => CommServRef.Send(req);

        public object GetCommserveSoftwareCache(EVGuiMsg.GetCommserveSoftwareCacheDetailsReq req, int userId, int localeId) => CommServRef.Send(req);

        /// <summary>
        /// The reply is cast to TResp, so a reply of another type throws InvalidCastException.
        /// </summary>
        public TResp ProcessRequest<TReq, TResp>(TReq req, int userId, int localeId) => (TResp)CommServRef.Send(req, typeof(TResp));

        public object GetAuditTrail(AppMsg.GetAuditTrailInfoRequest req, int userId, int localeId) => CommServRef.Send(req);

        public object SetAuditTrail(AppMsg.SetAuditTrailInfoRequest req, int userId, int localeId) => CommServRef.Send(req);

        public object GetCustomCalendar(AppMsg.GetCustomCalendarInfoRequest req, int userId, int localeId) => CommServRef.Send(req);

        public object SetCustomCalendar(AppMsg.SetCustomCalendarInfoRequest req, int userId, int localeId) => CommServRef.Send(req);

        public object GetJobManagementSetting(AppMsg.GetJobManagementSettingsRequest req, int userId, int localeId) => CommServRef.Send(req);

        public object SetJobManagementSetting(AppMsg.SetJobManagementSettingsRequest req, int userId, int localeId) => CommServRef.Send(req);

        public object ProcessRequestForWebServerConfiguration<T>(T req, int userId, int localeId) => CommServRef.Send(req);

        /// <summary>One message both ways: a request that carries settings stores them, an empty one reads them.</summary>
        public object ProcessRequestForFTPServerConfiguration(EVGuiMsg.ReportSettingReq req, int userId, int localeId)
        {
            // A request without extra is forwarded so the settings can be read; one with extra is
            // serialised whole and stored as the ReportSetting topic.
            if (req.extra == null)
            {
                return CommServRef.Send(req);
            }
            CommServRef.Store("ReportSetting", JsonSerializer.SerializeToNode(req, CommServRef.JsonOptions).AsObject());
            return Success();
        }

        /// <summary>
        /// The release must equal RelName exactly, case included.
        /// </summary>
        public object GetFTPServicePack(EVGuiMsg.GetFTPServicePackInfoReq req, int userId, int localeId) =>
            new { servicePacks = Rows("servicePacks", s => (string)s["release"] == req.RelName) };

        public object PerformDRBackup(TMMsgMsg.CommcellDRBackupReq req, int userId, int localeId) => CommServRef.Send(req);

        public object PerformSendLogFiles(TMMsgMsg.CreateTaskReq req) => CommServRef.Send(req);

        /// <summary>The additional settings of the CommServe client, which holds every one.</summary>
        public object GetCommCellAdditionalSettings(GetAdditionalSettingsRequest req, int userId, int localeId) =>
            new { registryKeys = Table("additionalSettings") };

        /// <summary>
        /// Matches ignores any id filter set to 0, and isPublic 0 drops the public test, so
        /// GetDefaultAlarm(0, 0, 0, 0) returns every alarm.
        /// </summary>
        public object GetDefaultAlarm(int commcellID, int ccGroupId, int companyId, int isPublic) => new
        {
            alarms = Rows("alarms", a => Matches(a, "commCellId", commcellID) && Matches(a, "ccGroupId", ccGroupId)
                && Matches(a, "companyId", companyId) && (isPublic == 0 || (bool)a["isPublic"]))
        };

        public object GetCommCellActivityControlProperties() => new { activityControlOptions = Table("activityControl") };

        /// <summary>
        /// The number becomes text because SetActivityControl compares text; for example, 3 matches
        /// a row whose activityType is 3.
        /// </summary>
        public object EnableCommCellActivityControl(int activityType) => SetActivityControl(activityType.ToString(), true);

        public object DisableCommCellActivityControlProperties(string activityType) => SetActivityControl(activityType, false);

        private static object SetActivityControl(string activityType, bool enabled)
        {
            // Comparing ToString forms lets a row's activityType match whether it is stored as a
            // number or as a string.
            JsonNode activity = Table("activityControl").FirstOrDefault(a => a["activityType"].ToString() == activityType);
            if (activity == null)
            {
                return Error(string.Format("Activity type [{0}] does not exist.", activityType));
            }
            activity["enabled"] = enabled;
            return Success();
        }

        /// <summary>
        /// A file counts only if it exists and is valid; a tape-only file counts only when
        /// considerTapeOnlyDataAsValid is true.
        /// </summary>
        public bool IsArchiveFileValid(int id, bool considerTapeOnlyDataAsValid) =>
            Table("archiveFiles").Any(f => (int)f["id"] == id && (bool)f["valid"] && (!(bool)f["tapeOnly"] || considerTapeOnlyDataAsValid));

        public object GetProxySettings() => CommServRef.Topic("ProxyClient");

        public object SetProxySettings(EVGuiMsg.SetProxyClientReq req) => CommServRef.Send(req);

        public object GetVsaUserSetupStatus(string userId)
        {
            // The text id is compared with each row's userId as text, so "5" matches a stored 5.
            // No match throws a 404.
            JsonNode user = Table("users").FirstOrDefault(u => u["userId"].ToString() == userId) ?? throw NotFound("User", userId);
            return new { Step = (string)user["vsaStep"] };
        }

        public object SetVsaUserSetupStatus(string userId, string step)
        {
            // Uses the same text comparison, but a missing user yields an error GenericResp
            // instead of a 404.
            JsonNode user = Table("users").FirstOrDefault(u => u["userId"].ToString() == userId);
            if (user == null)
            {
                return Error(string.Format("User [{0}] does not exist.", userId));
            }
            user["vsaStep"] = step;
            return Success();
        }

        public object browseEvents(int clientId, long fromTime, long toTime, bool showInfo, bool showMinor, bool showMajor,
            bool showCritical, bool showGuiAudit, int jobId, bool showAnomalous)
        {
            // Maps each severity name to its flag. A row whose severity is not one of these four
            // keys makes the indexer throw KeyNotFoundException.
            var shown = new Dictionary<string, bool>() { ["info"] = showInfo, ["minor"] = showMinor, ["major"] = showMajor, ["critical"] = showCritical };
            return new
            {
                events = Rows("events", e => (clientId == -1 || (int)e["clientId"] == clientId)
                    && (long)e["time"] >= fromTime && (long)e["time"] <= toTime && shown[(string)e["severity"]]
                    && (showGuiAudit || !(bool)e["guiAudit"]) && Matches(e, "jobId", jobId)
                    && (!showAnomalous || (bool)e["anomalous"]))
            };
        }

        public object getEventDetails(int eventId) =>
            Table("events").FirstOrDefault(e => (int)e["id"] == eventId) ?? throw NotFound("Event", eventId);

        /// <summary>Flag longToShort keeps [url] and answers its short form; shortToLong answers the url a short one stands for.</summary>
        public object getShortUrl(string url, AppMsg.UrlConvertionFlag flag)
        {
            // Short urls are the keys of the ShortUrls topic and long urls are their values.
            JsonObject urls = CommServRef.Topic("ShortUrls");
            if (flag == AppMsg.UrlConvertionFlag.shortToLong)
            {
                return new { longUrl = (string)urls[url] ?? throw NotFound("Short url", url) };
            }
            // A url already kept reuses its short form. A new one gets "/s/" plus the entry count
            // plus one, so with 4 entries kept it becomes /s/5.
            string shortUrl = urls.FirstOrDefault(u => (string)u.Value == url).Key ?? "/s/" + (urls.Count + 1);
            urls[shortUrl] = url;
            // The topic is stored after every long-to-short request, even when an existing entry
            // was reused.
            CommServRef.Store("ShortUrls", urls);
            return new { shortUrl };
        }

        public object GetFolders(int type) => new { folders = Rows("folders", f => (int)f["entityType"] == type) };

        /// <summary>
        /// The (int?) cast lets rows without a folderId compare as null and drop out instead of
        /// throwing.
        /// </summary>
        public object GetFolderAssociations(int folderId) => new { entities = Rows("entities", e => (int?)e["folderId"] == folderId) };
    }
}
