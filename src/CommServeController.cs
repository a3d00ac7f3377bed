/*
 * Serves REST endpoints for commcell-wide settings, licensing, entity search, events and related
 * lookups. Most actions read query, route, header or body values, create a new
 * CVWebHandlerCommServe for that call, invoke one handler method and return its result through Ok,
 * so no handler state survives between requests. A few actions go through the injected
 * ICommServeRESTApiDBContext or the base ProcessMessage instead. Handler calls that need a caller
 * get the session user id and the locale captured at construction. The license endpoints share
 * state through one global parameter holding an uploaded file path: opType 1 writes it, the
 * availability check reads it, and opType 2 applies the file, deletes it and clears the parameter.
 * Cloud download posts a SOAP request to the base URL stored in the licenseServerBaseUrl global
 * parameter and returns the decoded license text.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using AppMgrCppSharp;
using GALLANIX.WebServer.Handlers;
using GALLANIX.WebServer.Services;
using CVWebControllerCommserveStandard;
using static CvEntitiesMsg;
using System.Text.Encodings.Web;
using System.Text.Unicode;
using static System.Net.Mime.MediaTypeNames;
using System.Linq;
using System.Xml.Serialization;
using static AppMsg;
using static ApiMsg;
using static GuiJRMsg;
using System.Net.Http.Headers;

namespace GALLANIX.WebServer.Controllers
{
    /// <summary>
    /// Routes are declared per action. In ASP.NET Core a template that begins with '/' is absolute
    /// and skips any controller-level prefix, while the others combine with it. Several routes are
    /// aliases that make the same handler call, for example CommServ/TimeZone and both
    /// getCommServTimeTimeZone forms, so changing one handler method changes every alias.
    /// </summary>
    public class CommserveController : CVControllerBase
    {
        /// <summary>
        /// Global parameter key that holds the path of an uploaded license file.
        /// UploadAndUpdateLicense with opType 1 writes the path here, opType 2 reads it, applies
        /// the file and resets it to an empty string, and GetLicenseAvailabilityStatus reads it to
        /// report whether a file is waiting. Renaming the key breaks the hand-off between these
        /// separate calls.
        /// </summary>
        private const string UPLOADED_LICENSE_FILE_PATH = "licenseFileUploadPath";
        /// <summary>
        /// Read once in the constructor from the session. Every action of this instance passes this
        /// same value to handlers, together with LoggedInUserId.
        /// </summary>
        private int CurrentLocaleId;
        /// <summary>
        /// Looks the session user up again on each read instead of caching it, so each use inside
        /// an action calls WebSessionInfo once more. Returns the userId field of the UserEntity
        /// that call fills.
        /// </summary>
        private int LoggedInUserId
        {
            get
            {
                UserEntity loggedInUser;
                WebSessionInfo.GetLoggedInUserInfo(out loggedInUser);
                return loggedInUser.userId;
            }
        }

        /// <summary>
        /// Same session lookup as LoggedInUserId, but returns the user name instead of the id.
        /// </summary>
        private string LoggedInUsername
        {
            get
            {
                UserEntity loggedInUser;
                WebSessionInfo.GetLoggedInUserInfo(out loggedInUser);
                return loggedInUser.userName;
            }
        }

        /// <summary>
        /// Database-facing context supplied by dependency injection. The commcell info, appliance
        /// type, console parameter and email server POST endpoints use it directly instead of a
        /// CVWebHandlerCommServe.
        /// </summary>
        protected ICommServeRESTApiDBContext commServContext { get; }

        /// <summary>
        /// Hands the service provider to the base class and keeps the context. Because the locale
        /// is read here, it reflects the session as seen when this controller instance was created.
        /// </summary>
        public CommserveController(IServiceProvider provider, ICommServeRESTApiDBContext cvContext) : base(provider)
        {
            CurrentLocaleId = WebSessionInfo.LocaleId;
            commServContext = cvContext;
        }

        /// <summary>
        /// Forwards the posted caller request to getManagedResp and returns the reply unchanged.
        /// The handler object is built for this call only.
        /// </summary>
        [HttpPost("ManagedService")]
        public IActionResult GetManagedServiceInfo([FromBody] ManagedCallerReq req)
        {
            CVWebHandlerCommServe objCVHandler = new CVWebHandlerCommServe();
            var processingInfoObj = objCVHandler.getManagedResp(req);
            return Ok(processingInfoObj);
        }

        /// <summary>
        /// Makes the same GetTimeZone call as the GET and POST getCommServTimeTimeZone routes, so
        /// all three return the same shape.
        /// </summary>
        [HttpGet("CommServ/TimeZone")]
        public IActionResult GetCommServTimeZone()
        {
            CVWebHandlerCommServe objCVHandler = new CVWebHandlerCommServe();
            var processingInfoObj = objCVHandler.GetTimeZone();
            return Ok(processingInfoObj);
        }

        /// <summary>
        /// Returns the same GetBrowsePathVersionInfo result as GetVersionInfo below; the two routes
        /// differ only in path.
        /// </summary>
        [HttpGet("CommServ/Version")]
        public IActionResult GetCommServVersion()
        {
            CVWebHandlerCommServe objCVHandler = new CVWebHandlerCommServe();
            var processingInfoObj = objCVHandler.GetBrowsePathVersionInfo();
            return Ok(processingInfoObj);
        }

        /// <summary>
        /// Three routes reach this one action, two GET and one POST. None of them takes input, and
        /// all return the handler's GetOemId result.
        /// </summary>
        [HttpGet("getOemId")]
        [HttpGet("CommServ/OemId")]
        [HttpPost("getOemId")]
        public IActionResult GetCommServOemId()
        {
            CVWebHandlerCommServe objCVHandler = new CVWebHandlerCommServe();
            var processingInfoObj = objCVHandler.GetOemId();
            return Ok(processingInfoObj);
        }

        /// <summary>
        /// Alias of CommServ/Version with the same handler call.
        /// </summary>
        [HttpGet("GetVersionInfo")]
        public IActionResult GetVersionInfo()
        {
            CVWebHandlerCommServe objCVHandler = new CVWebHandlerCommServe();
            var processingInfoObj = objCVHandler.GetBrowsePathVersionInfo();
            return Ok(processingInfoObj);
        }

        /// <summary>
        /// Reachable by POST getDocumentationLink or GET DocumentationLink. Both return the
        /// handler's GetDocLink result.
        /// </summary>
        [HttpPost("getDocumentationLink")]
        [HttpGet("DocumentationLink")]
        public IActionResult GetDocumentationLink()
        {
            CVWebHandlerCommServe objCVHandler = new CVWebHandlerCommServe();
            var processingInfoObj = objCVHandler.GetDocLink();
            return Ok(processingInfoObj);
        }

        /// <summary>
        /// GET form; the POST twin below makes the same GetAppLicenses call and also reads no body.
        /// </summary>
        [HttpGet("getApplicationLicenses")]
        public IActionResult GetApplicationLicenses()
        {
            CVWebHandlerCommServe objCVHandler = new CVWebHandlerCommServe();
            var processingInfoObj = objCVHandler.GetAppLicenses();
            return Ok(processingInfoObj);
        }

        /// <summary>
        /// POST twin of the GET route above, with no body parameter.
        /// </summary>
        [HttpPost("getApplicationLicenses")]
        public IActionResult GetApplicationLicensesPost()
        {
            CVWebHandlerCommServe objCVHandler = new CVWebHandlerCommServe();
            var processingInfoObj = objCVHandler.GetAppLicenses();
            return Ok(processingInfoObj);
        }

        /// <summary>
        /// The posted IdName is forwarded to GetWSClientProperty as received, with no checks in
        /// this action.
        /// </summary>
        [HttpPost("getWebServerClientProperty")]
        public IActionResult GetWebServerClientProperty([FromBody] AppMsg.IdName req)
        {
            CVWebHandlerCommServe objCVHandler = new CVWebHandlerCommServe();
            var processingInfoObj = objCVHandler.GetWSClientProperty(req);
            return Ok(processingInfoObj);
        }

        /// <summary>
        /// GET form of getCommServTimeTimeZone. It returns the same GetTimeZone result as
        /// CommServ/TimeZone.
        /// </summary>
        [HttpGet("getCommServTimeTimeZone")]
        public IActionResult GetCommServTimeTimeZone()
        {
            CVWebHandlerCommServe objCVHandler = new CVWebHandlerCommServe();
            var processingInfoObj = objCVHandler.GetTimeZone();
            return Ok(processingInfoObj);
        }

        /// <summary>
        /// POST form of the route above, with no body parameter.
        /// </summary>
        [HttpPost("getCommServTimeTimeZone")]
        public IActionResult GetCommServTimeTimeZone_Post()
        {
            CVWebHandlerCommServe objCVHandler = new CVWebHandlerCommServe();
            var processingInfoObj = objCVHandler.GetTimeZone();
            return Ok(processingInfoObj);
        }

        /// <summary>
        /// Takes no input and returns whatever GetComplSearchUrls builds.
        /// </summary>
        [HttpPost("getComplianceSearchUrls")]
        public IActionResult GetComplianceSearchUrls()
        {
            CVWebHandlerCommServe objCVHandler = new CVWebHandlerCommServe();
            var processingInfoObj = objCVHandler.GetComplSearchUrls();
            return Ok(processingInfoObj);
        }

        /// <summary>
        /// Takes no input. The handler works out the capabilities without any user argument from
        /// this action.
        /// </summary>
        [HttpPost("GetUserCapabilitiesAtCommcell")]
        public IActionResult GetUserCapabilitiesAtCommcell()
        {
            CVWebHandlerCommServe objCVHandler = new CVWebHandlerCommServe();
            var processingInfoObj = objCVHandler.GetUserCapabilitiesAtCommcell();
            return Ok(processingInfoObj);
        }

        /// <summary>
        /// Reads three integer request parameters through the base helper, passing 0 as the
        /// fallback argument, so a parameter left out reaches the handler as 0. For example, a
        /// request carrying only taskId=12 leads to CheckScheduleSecurity(12, 0, 0).
        /// </summary>
        [HttpPost("CheckScheduleSecurity")]
        public IActionResult CheckScheduleSecurity()
        {
            Logger.Write(Severity.verbose, "Processing input request for CheckScheduleSecurity",
                "CheckScheduleSecurity");

            int taskId = GetConvertParameter<int>("taskId", 0, "CheckScheduleSecurity");
            int userId = GetConvertParameter<int>("userId", 0, "CheckScheduleSecurity");
            int reportId = GetConvertParameter<int>("reportId", 0, "CheckScheduleSecurity");

            CVWebHandlerCommServe objCVHandler = new CVWebHandlerCommServe();
            var processingInfoObj = objCVHandler.CheckScheduleSecurity(taskId, userId, reportId);
            return Ok(processingInfoObj);
        }

        /// <summary>
        /// GET counterpart that takes no parameters, unlike the commcell-level capability POST
        /// above.
        /// </summary>
        [HttpGet("GetUserCapabilities")]
        public IActionResult GetUserCapabilities()
        {
            CVWebHandlerCommServe objCVHandler = new CVWebHandlerCommServe();
            var processingInfoObj = objCVHandler.GetUserCapabilities();
            return Ok(processingInfoObj);
        }

        /// <summary>
        /// A missing or unbindable body is rejected with ParameterException before any handler is
        /// built; a present body goes to UpdateLicense as is. ApplyLicense builds the same request
        /// type itself, with only the local file path set.
        /// </summary>
        [HttpPost("updateLicense")]
        public IActionResult UpdateLicense([FromBody] EVGuiMsg.UpdateLicenseInfo licenseReq)
        {
            if (null == licenseReq)
            {
                throw new ParameterException("Invalid input. License Req detail not specified ",
                    "UpdateLicense");
            }

            CVWebHandlerCommServe cVWebHandlerCommServe = new CVWebHandlerCommServe();
            var processingInfoObj = cVWebHandlerCommServe.UpdateLicense(licenseReq);
            return Ok(processingInfoObj);
        }

        /// <summary>
        /// Dispatches on the opType query value. 0 uploads the body and applies it at once. 1
        /// uploads the body and only records the saved path in the global parameter. 2 applies the
        /// file recorded earlier and then removes it. Any other value raises a 500
        /// HandlerException. A client can therefore call opType 1 now and opType 2 later, and
        /// GetLicenseAvailabilityStatus reports true in between for as long as the recorded file
        /// exists.
        /// </summary>
        [HttpPost("License")]
        public async Task<IActionResult> UploadAndUpdateLicense([FromQuery] int opType = 0)
        {
            // Stays null when ApplyLicense returns null; Ok(null) is then sent back.
            EVGuiMsg.GenericResp response = null;
            string uploadedFilePath = string.Empty;
            Logger.Write(Severity.info, string.Format("Operation Type: [{0}]", opType),
                "UploadAndUpdateLicense");

            // Fresh License install or store the uploaded license in parallel, 
            // when user is on trial plan. (opType 0)
            if (opType == 0)
            {
                // UploadLicense throws a HandlerException for a body that does not look like a
                // license, so ApplyLicense only runs with a path from a successful upload.
                uploadedFilePath = await UploadLicense();
                response = ApplyLicense(uploadedFilePath);
            }
            else if (opType == 1)
            {
                // store the uploaded license. (called at plan upgrade)
                uploadedFilePath = await UploadLicense();
                // UploadLicense throws on failure rather than returning a blank value, so this
                // check only catches a blank path reported by an upload that otherwise succeeded.
                if (!string.IsNullOrWhiteSpace(uploadedFilePath))
                {
                    // A return of 0 from set counts as success. Any other value produces errorCode
                    // 7, while the uploaded file stays on disk at its saved path.
                    long ret = new AppMgrCppSharp.CVGlobalParamCppSharp().set(UPLOADED_LICENSE_FILE_PATH, uploadedFilePath);
                    response = ret == 0 ? new EVGuiMsg.GenericResp() { errorCode = 0 } :
                        new EVGuiMsg.GenericResp()
                        {
                            errorCode = 7,
                            errorMessage = "Upload succeeded but failed to set the upload path."
                        };
                }
                else
                {
                    response = new EVGuiMsg.GenericResp()
                    {
                        errorCode = 7,
                        errorMessage = "Failed to upload license. Upload path is invalid."
                    };
                }
            }
            // Apply already uploaded license
            else if (opType == 2)
            {
                // Reads back the path stored by an earlier opType 1 call.
                uploadedFilePath = CommServRef.GetGlobalParam(UPLOADED_LICENSE_FILE_PATH,
                    "UploadAndUpdateLicense");

                // The path must be non-blank and the file must exist. A stored path whose file is
                // gone gets the same errorCode 5 reply as an empty parameter.
                if (!string.IsNullOrWhiteSpace(uploadedFilePath) && File.Exists(uploadedFilePath))
                {
                    // ApplyLicense wraps any failure in a HandlerException. When it throws,
                    // neither the delete nor the parameter reset below runs, and the stored path
                    // remains for another attempt.
                    response = ApplyLicense(uploadedFilePath);

                    // Remove the file after appling it.
                    if (response != null)
                    {
                        // Cleanup follows any non-null reply, whatever its errorCode, so a license
                        // the handler rejected is also deleted and has to be uploaded again.
                        Logger.Write(Severity.info, string.Format("Received errorCode: [{0}], errorMessage: [{1}]",
                            response.errorCode, response.errorMessage), "UploadAndUpdateLicense");

                        // delete the license file.
                        try
                        {
                            // A failed delete is only logged. The response is still returned and
                            // the parameter is still cleared.
                            File.Delete(uploadedFilePath);
                        }
                        catch (Exception e)
                        {
                            Logger.Write(Severity.error, string.Format("Could not delete license file at: [{0}], exception:\n [{1}]",
                                uploadedFilePath, e), "UploadAndUpdateLicense");
                        }

                        // Clear the set global param.
                        long ret = new AppMgrCppSharp.CVGlobalParamCppSharp().set(UPLOADED_LICENSE_FILE_PATH, "");
                        // After the empty string is written, later availability checks and opType
                        // 2 calls see a blank path. A failure to write it is only logged as a
                        // warning, which leaves the old path in place.
                        if (ret != 0)
                        {
                            Logger.Write(Severity.warning, "Failed to clear the upload path.",
                                "UploadAndUpdateLicense");
                        }
                    }
                }
                else
                {
                    // Covers both a blank parameter and a missing file.
                    response = new EVGuiMsg.GenericResp()
                    {
                        errorCode = 5,
                        errorMessage = "License file not available."
                    };
                }
            }
            else
            {
                // Values other than 0, 1 and 2 end here with status 500, and the opType appears in
                // the message.
                throw new HandlerException(500, "Invalid Operation, opType: [{0}]", opType);
            }
            return Ok(response);
        }

        /// <summary>
        /// Saves the file from http request [req] to a temporary location.
        /// </summary>
        /// <returns> The path of the saved file. </returns>
        private async Task<string> UploadLicense()
        {
            // The action binds no [FromBody] parameter, so the raw body is read here as the
            // license source.
            Logger.Write(Severity.verbose, "Uploading License...", "UploadLicense");

            string newPath;
            DM2ContentIndexingMsg.UploadFileResp uploadFileResp = new DM2ContentIndexingMsg.UploadFileResp();

            // Reads the whole request body as one string before any check.
            var body = await new StreamReader(HttpContext.Request.Body).ReadToEndAsync();
            // A quick shape test rather than XML parsing: after leading whitespace the text must
            // start with '<' and must contain 'Activationkey' somewhere, in any letter case. For
            // example '  <Lic><ActivationKey>…' passes, while a JSON body, or an XML body without
            // that word, is rejected with HandlerError code 1.
            if (string.IsNullOrEmpty(body) ||
                !(body.TrimStart().StartsWith("<") && body.Contains("Activationkey", StringComparison.OrdinalIgnoreCase)))
            {
                throw new HandlerException(HandlerError.HandlerError, 1, "An invalid License File has been detected.",
                    null, "UploadLicense");
            }
            // The text is turned back into ASCII bytes inside a memory stream because
            // uploadLicenseFile takes a stream. It reports the saved path and a response through
            // out parameters.
            var stream = new MemoryStream(Encoding.ASCII.GetBytes(body));
            new CVLicenseXmlUpload().uploadLicenseFile(stream, out newPath, out uploadFileResp);

            // A non-zero errorCode becomes a 500 whose message is the response's ToString text;
            // newPath is not returned in that case.
            if (uploadFileResp.errorCode != 0)
            {
                throw new HandlerException(500, uploadFileResp.ToString(), "UploadLicense");
            }

            Logger.Write(Severity.verbose, string.Format("License file uploaded to: [{0}]", newPath),
                "UploadLicense");

            // Callers receive the location chosen by uploadLicenseFile, which opType 1 stores in
            // the global parameter.
            return newPath;
        }

        /// <summary>
        /// Applys the License at (filePath).
        /// </summary>
        private EVGuiMsg.GenericResp ApplyLicense(string filePath)
        {
            // Builds an UpdateLicenseInfo that carries only the local path and hands it to the
            // same UpdateLicense handler that the updateLicense endpoint calls.
            Logger.Write(Severity.trace, "Applying License...", "ApplyLicense");
            EVGuiMsg.GenericResp licenseResponse = null;

            try
            {
                EVGuiMsg.UpdateLicenseInfo licenseReq = new EVGuiMsg.UpdateLicenseInfo()
                {
                    // Pass the local file path, so that CVD can validate
                    // and apply the license & then go download the 
                    // detailed license info from Licensing Portal
                    localPathOfLicenseFile = filePath
                };

                CVWebHandlerCommServe commServeHandler = new CVWebHandlerCommServe();
                licenseResponse = commServeHandler.UpdateLicense(licenseReq);

            }
            catch (Exception e)
            {
                // Any exception, including one thrown by the handler, is logged in full and
                // rethrown as a 500 carrying only its message. Callers therefore get either a
                // response, which may be null, or a HandlerException.
                Logger.Write(Severity.error, e, "ApplyLicense");
                throw new HandlerException(500, e.Message.ToString());
            }

            return licenseResponse;
        }

        /// <summary>
        /// Checks if license file is present or not
        /// </summary>
        /// <returns> The True if File is present else False. </returns>
        [HttpGet("License/AvailabilityStatus")]
        public IActionResult GetLicenseAvailabilityStatus()
        {
            // Stays false unless the stored path is non-blank and the file is still on disk. For
            // example, once opType 2 has cleared the parameter this returns false, and it also
            // returns false for a stored path whose file has been removed.
            bool licenseAvailableStatus = false;
            string filePath = CommServRef.GetGlobalParam(UPLOADED_LICENSE_FILE_PATH,
                    "GetLicenseAvailabilityStatus");

            if (!string.IsNullOrWhiteSpace(filePath) && File.Exists(filePath))
            {
                licenseAvailableStatus = true;
            }

            // The path is logged next to the flag, so a false result can be traced to a blank
            // parameter or to a missing file.
            Logger.Write(Severity.verbose, string.Format("LicenseAvailabilityStatus: [{0}], filePath: [{1}]",
                licenseAvailableStatus, filePath), "GetLicenseAvailabilityStatus");

            return Ok(licenseAvailableStatus);
        }

        /// <summary>
        /// Calls LG server to download the license for the given commserve's commcellId and guid.
        /// </summary>
        [HttpPost("License/DownloadFromCloud")]
        public IActionResult DownloadLicenseFromCloud([FromBody] EVGuiMsg.FetchLicenseReq licenseReq)
        {
            // Starts empty. The branches below fill errorResp on failure or content on success. If
            // the reply has no matching response element, both stay unset and the empty object is
            // returned.
            var fetchLicResp = new EVGuiMsg.FetchLicenseResp();
            // A null value means the licenseServerBaseUrl global parameter is blank, which leads
            // to the errorCode 7 reply at the end.
            var baseUrl = GetLGServerBaseUrl();
            if (!string.IsNullOrWhiteSpace(baseUrl))
            {
                // Hit LG server to download the license
                var webRequest = baseUrl + "CvLicensingService.asmx?op=LoadLicenseByIdGuid";
                // GetLGServerBaseUrl guarantees a trailing '/', so appending the service page
                // forms a proper path, and the op query names the SOAP operation. A new HttpClient
                // is created for this one request.
                HttpClient client = new HttpClient();
                // The SOAP envelope is sent as UTF-8 text/xml. Reading .Result makes the action
                // wait for the LG server's answer before it continues.
                var content = new StringContent(GetLGRequestXML(licenseReq), Encoding.UTF8, "text/xml");
                HttpResponseMessage response = client.PostAsync(webRequest, content).Result;

                // A non-success HTTP status is reported as errorCode 3 with a fixed message, and
                // the response body is not read.
                if (!response.IsSuccessStatusCode)
                {
                    Logger.Write(Severity.error, string.Format("Error getting response from LG. Received error code: [{0}]",
                        response.StatusCode), "DownloadLicenseFromCloud");
                    fetchLicResp.errorResp = new EVGuiMsg.GenericResp()
                    {
                        errorCode = 3,
                        errorMessage = "Failed to download license."
                    };
                }
                else
                {
                    // Anything that goes wrong from here on is caught below and turned into a 500:
                    // malformed XML, a missing result element, or result text that Boolean.Parse
                    // rejects.
                    try
                    {
                        // Get the XML received
                        XDocument xDoc = XDocument.Parse(response.Content.ReadAsStringAsync().Result);
                        // Element names are looked up in the service's namespace. Each
                        // LoadLicenseByIdGuidResponse element that is found overwrites what the
                        // previous one set, so with several elements the last one decides, and the
                        // reply could end up carrying both content and errorResp.
                        XNamespace ns = "http://tempuri.org/";

                        // Parse through the XML
                        foreach (var item in xDoc.Descendants(ns + "LoadLicenseByIdGuidResponse"))
                        {
                            // Casting an XElement to string gives null when the element is
                            // missing. Boolean.Parse then throws on that null, and the catch below
                            // turns it into a 500.
                            string result = (string)item.Element(ns + "LoadLicenseByIdGuidResult");
                            string licenseContent = (string)item.Element(ns + "licenseResponse");
                            string errMsg = (string)item.Element(ns + "errMsg");

                            Logger.Write(Severity.trace, "Received LoadLicenseByIdGuidResult: [" +
                                result + "] and errMsg: [" + errMsg + "]", "DownloadLicenseFromCloud");

                            // Boolean.Parse accepts 'true' or 'false' in any case, so 'True' works
                            // and 'yes' throws. A false result passes the LG error message on with
                            // errorCode 3. A true result stores licenseResponse after HtmlDecode.
                            // Reading the element has already undone one level of XML escaping,
                            // and any entities still present, such as '&lt;Key&gt;', are decoded
                            // here to '<Key>'.
                            if (!(Boolean.Parse(result)))
                            {
                                Logger.Write(Severity.error, string.Format("Received error from LG for CommCellID: [{0}]",
                                    licenseReq.commCellId), "DownloadLicenseFromCloud");
                                fetchLicResp.errorResp = new EVGuiMsg.GenericResp()
                                {
                                    errorCode = 3,
                                    errorMessage = errMsg
                                };
                            }
                            else
                            {
                                // successfully obtained the license, send it to client.
                                fetchLicResp.content = System.Web.HttpUtility.HtmlDecode(licenseContent);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // The exception is logged with its details, but the client gets only a
                        // fixed message with status 500.
                        Logger.Write(Severity.error, string.Format("Exception occurred during downloading license from LG: [{0}]", e),
                            "DownloadLicenseFromCloud");
                        throw new HandlerException(500, "Failed to download license");
                    }
                }
            }
            else
            {
                // Reached when the base URL global parameter is blank; no request is sent.
                Logger.Write(Severity.error, "Invalid Server Configuration.", "DownloadLicenseFromCloud");
                fetchLicResp.errorResp = new EVGuiMsg.GenericResp() { errorCode = 7, errorMessage = "Invalid Server Configuration." };
            }

            // The reply is 200 in every non-exception path; the outcome is in errorResp or
            // content.
            return Ok(fetchLicResp);
        }

        /// <summary>
        /// Returns the base url of LG stored in CommcellDB's global params.
        /// </summary>
        /// <returns> The base url string. </returns>
        private string GetLGServerBaseUrl()
        {
            // Get the LG server's base url
            var baseUrl = CommServRef.GetGlobalParam("licenseServerBaseUrl", "GetLGServerBaseUrl");

            // A blank or whitespace-only value gives null. Otherwise a trailing '/' is added when
            // absent, so 'abc/svc' becomes 'abc/svc/', and a value that already ends in '/' is
            // returned unchanged.
            if (!string.IsNullOrWhiteSpace(baseUrl))
            {
                // base url needs to end with a '/'
                if (!baseUrl.EndsWith('/'))
                {
                    baseUrl += "/";
                }
                return baseUrl;
            }

            return null;
        }

        /// <summary>
        /// Forms the xml request for the LG server.
        /// </summary>
        /// <param name="req"> The FetchLicenseReq </param>
        /// <returns> The LG Request string corresponding to the LoadLicenseByidGuid service. </returns>
        private string GetLGRequestXML(EVGuiMsg.FetchLicenseReq req)
        {
            // string.Format puts commCellId into {0} and guid into {1}. Because the template
            // passes through Format, any literal brace added to it must be doubled, and the
            // doubled quotes are the escape for a verbatim string. The licenseResponse and errMsg
            // elements are sent with the text null, and timeOutInSeconds is fixed at 45.
            var xml = string.Format(@"<soap:Envelope xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:soap=""http://schemas.xmlsoap.org/soap/envelope/"">
                               <soap:Header/>
                               <soap:Body>
                               <LoadLicenseByIdGuid xmlns=""http://tempuri.org/"">
                               <commcellId>{0}</commcellId>
                               <guid>{1}</guid>
                               <licenseResponse>null</licenseResponse>
                               <errMsg>null</errMsg>
                               <timeOutInSeconds>45</timeOutInSeconds>   </LoadLicenseByIdGuid>
                               </soap:Body>
                            </soap:Envelope>", req.commCellId, req.guid);

            // The complete envelope, including the guid, is written at trace level.
            Logger.Write(Severity.trace, string.Format("Request XML:\n [{0}]", xml),
                "GetLGRequestXML");

            return xml;
        }

        [HttpGet("GetCSVersion")]
        [HttpPost("GetCSVersion")]
        public IActionResult GetCSVersion([AllowNull] String body = "")
        {
            // Sends a new, empty IdName to GetCSVersion; the optional body string plays no part in
            // the call.
            EVGuiMsg.IdName id_name = new EVGuiMsg.IdName();
            CVWebHandlerCommServe objCVHandler = new CVWebHandlerCommServe();
            var processingInfoObj = objCVHandler.GetCSVersion(id_name);
            return Ok(processingInfoObj);
        }

        /// <summary>
        /// The posted EULA flag request goes to the handler unchanged.
        /// </summary>
        [HttpPost("SetEULAFlag")]
        public IActionResult SetEULAFlag([FromBody] DM2ContentIndexingMsg.SetEULAFlagRequest req)
        {

            CVWebHandlerCommServe objCVHandler = new CVWebHandlerCommServe();
            var processingInfoObj = objCVHandler.SetEULAFlag(req);
            return Ok(processingInfoObj);
        }
        /// <summary>
        /// XMLDecoder.ReadXml turns the posted XML text into a message object. A null result gives
        /// a 400 with an empty body. Otherwise the object goes through Ok, so the normal output
        /// formatter serializes it, which gives a JSON client the JSON form of that message.
        /// </summary>
        [HttpPost("JsonObject")]
        public IActionResult XMLToJsonConvert([FromBody] String xml)
        {
            object xmlMsgObj = XmlManagedMsg.XMLDecoder.ReadXml(xml);

            if(xmlMsgObj != null)
            {
                return Ok(xmlMsgObj);
            }
            else
            {
                return StatusCode(400, null);
            }
        }

        /// <summary>
        /// paramName comes from the route segment and goes to the string form of GetGlobalParam
        /// without checks.
        /// </summary>
        [HttpGet("GlobalParam/{paramName}")]
        public IActionResult GetGlobalParam(string paramName)
        {
            Logger.Write(Severity.verbose, "Processing input request for GetGlobalParam",
                "GetGlobalParam");

            CVWebHandlerCommServe objCVHandler = new CVWebHandlerCommServe();
            var processingInfoObj = objCVHandler.GetGlobalParam(paramName);

            return Ok(processingInfoObj);
        }

        /// <summary>
        /// GET FeedbackURL and POST GetfeedbackURL are aliases for the same handler call.
        /// </summary>
        [HttpGet("FeedbackURL")]
        [HttpPost("GetfeedbackURL")]
        public IActionResult GetfeedbackURL()
        {
            Logger.Write(Severity.verbose, "Processing input request for GetfeedbackURL",
                "GetfeedbackURL");

            CVWebHandlerCommServe objCVHandler = new CVWebHandlerCommServe();
            var processingInfoObj = objCVHandler.GetfeedbackURL();

            return Ok(processingInfoObj);
        }

        /// <summary>
        /// Returns the handler's list with no filter parameters.
        /// </summary>
        [HttpGet("LockedAccounts")]
        public IActionResult GetLockedAccounts()
        {
            Logger.Write(Severity.verbose, "Processing get request for GetLockedAccounts", "GetLockedAccounts");
            CVWebHandlerCommServe objCVHandler = new CVWebHandlerCommServe();
            var processingInfoObj = objCVHandler.GetLockedAccounts();
            return Ok(processingInfoObj);
        }

        /// <summary>
        /// PUT on the same route as the GET above. The UnlockAccountsReq body goes straight to the
        /// handler.
        /// </summary>
        [HttpPut("LockedAccounts")]
        public IActionResult UnlockAccounts([FromBody] ApiMsg.UnlockAccountsReq request)
        {
            Logger.Write(Severity.verbose, "Processing put request for GetLockedAccounts", "UnlockAccounts");
            CVWebHandlerCommServe objCVHandler = new CVWebHandlerCommServe();
            var processingInfoObj = objCVHandler.UnlockAccounts(request);
            return Ok(processingInfoObj);
        }

        /// <summary>
        /// Seven section flags, each passed true as the fallback, so a bare GET asks for every
        /// section and a caller sends false to leave one out. For example,
        /// ?getScheduleDetails=false&amp;getNetworkDetails=false asks for the other five.
        /// </summary>
        [HttpGet("CommServ/Failover")]
        public IActionResult GetFailoverConfigDetails()
        {
            Logger.Write(Severity.verbose, "Processing input request for GetFailoverConfigDetails", "GetFailoverConfigDetails");

            bool getAlertInfo = GetConvertParameter<bool>("getAlertInfo", true, "GetFailoverConfigDetails");
            bool getFailoverNodesInfo = GetConvertParameter<bool>("getFailoverNodesInfo", true, "GetFailoverConfigDetails");
            bool getMonitoredClientsInfo = GetConvertParameter<bool>("getMonitoredClientsInfo", true, "GetFailoverConfigDetails");
            bool getMiscSettings = GetConvertParameter<bool>("getMiscSettings", true, "GetFailoverConfigDetails");
            bool getScheduleDetails = GetConvertParameter<bool>("getScheduleDetails", true, "GetFailoverConfigDetails");
            bool getNetworkDetails = GetConvertParameter<bool>("getNetworkDetails", true, "GetFailoverConfigDetails");
            bool getMonitoringNodesInfo = GetConvertParameter<bool>("getMonitoringNodesInfo", true, "GetFailoverConfigDetails");

            CVWebHandlerCommServe objCVHandler = new CVWebHandlerCommServe();
            var processingInfoObj = objCVHandler.GetFailoverConfigDetails(getAlertInfo, getFailoverNodesInfo,
                getMonitoredClientsInfo, getMiscSettings, getScheduleDetails, getNetworkDetails,
                getMonitoringNodesInfo);

            return Ok(processingInfoObj);
        }

        /// <summary>
        /// POST on the same route; the monitored-nodes request body goes straight to
        /// SetFailoverConfigDetails.
        /// </summary>
        [HttpPost("CommServ/Failover")]
        public IActionResult SetFailoverConfigDetails([FromBody] AppMsg.SetMonitoredNodesFailoverReq request)
        {
            Logger.Write(Severity.verbose, "Processing input request for SetFailoverConfigDetails", "SetFailoverConfigDetails");
            CVWebHandlerCommServe objCVHandler = new CVWebHandlerCommServe();

            var processingInfoObj = objCVHandler.SetFailoverConfigDetails(request);

            return Ok(processingInfoObj);
        }

        /// <summary>
        /// POST creates and the PUT below updates; both only log and forward the CustomEntity body.
        /// </summary>
        [HttpPost("CustomEntity")]
        public IActionResult CreateCustomEntity([FromBody] ApiMsg.CustomEntity request)
        {
            Logger.Write(Severity.verbose, "Processing input request for PUT CustomEntity", "CreateCustomEntity");
            CVWebHandlerCommServe objCVHandler = new CVWebHandlerCommServe();
            var processingInfoObj = objCVHandler.CreateCustomEntity(request);

            return Ok(processingInfoObj);
        }

        /// <summary>
        /// Same body type as the POST above, sent to UpdateCustomEntity.
        /// </summary>
        [HttpPut("CustomEntity")]
        public IActionResult UpdateCustomEntity([FromBody] ApiMsg.CustomEntity request)
        {
            Logger.Write(Severity.verbose, "Processing input request for PUT CustomEntity", "UpdateCustomEntity");
            CVWebHandlerCommServe objCVHandler = new CVWebHandlerCommServe();
            var processingInfoObj = objCVHandler.UpdateCustomEntity(request);

            return Ok(processingInfoObj);
        }

        /// <summary>
        /// The parameter named EntityType is a string route value, passed on as text.
        /// </summary>
        [HttpDelete("CustomEntity/{EntityType}")]
        public IActionResult DeleteCustomEntity(string EntityType)
        {
            Logger.Write(Severity.verbose, "Processing input request for DELETE CustomEntity", "DeleteCustomEntity");
            CVWebHandlerCommServe objCVHandler = new CVWebHandlerCommServe();
            var processingInfoObj = objCVHandler.DeleteCustomEntity(EntityType);

            return Ok(processingInfoObj);
        }

        /// <summary>
        /// The template writes ENTITYTYPE in capitals. ASP.NET Core matches route values to
        /// parameters without regard to case, so it still binds to EntityType.
        /// </summary>
        [HttpGet("CustomEntity/{ENTITYTYPE}")]
        public IActionResult GetCustomEntity(string EntityType)
        {
            Logger.Write(Severity.verbose, "Processing input request for GET CustomEntity", "GetCustomEntity");
            CVWebHandlerCommServe objCVHandler = new CVWebHandlerCommServe();
            var processingInfoObj = objCVHandler.GetCustomEntity(EntityType);

            return Ok(processingInfoObj);
        }

        /// <summary>
        /// Takes no parameters and returns the handler's client list for the proxy setting.
        /// </summary>
        [HttpGet("CommServ/InternetOptions/ProxyClientList")]
        public IActionResult GetClientListForProxy()
        {
            Logger.Write(Severity.verbose, "Processing input request for GET ClientListForProxy",
                "GetClientListForProxy");

            CVWebHandlerCommServe objCVHandler = new CVWebHandlerCommServe();
            var processingInfoObj = objCVHandler.GetClientListForProxy();

            return Ok(processingInfoObj);
        }

        /// <summary>
        /// packageId falls back to 0 when absent and is passed on as pkgID.
        /// </summary>
        [HttpGet("CommServ/ProxyClients")]
        public IActionResult GetProxyClientListByPackageId()
        {
            Logger.Write(Severity.verbose, "Processing input request for GET ProxyClientListByPackageId",
                "GetProxyClientListByPackageId");

            int pkgID = GetConvertParameter<int>("packageId", 0, "GetProxyClientListByPackageId");

            CVWebHandlerCommServe objCVHandler = new CVWebHandlerCommServe();
            var processingInfoObj = objCVHandler.GetProxyClientListByPackageId(pkgID);

            return Ok(processingInfoObj);
        }

        /// <summary>
        /// A null body is rejected before the handler runs. On success the reply is an empty 200,
        /// since this action sends back nothing from the handler.
        /// </summary>
        [HttpPost("Entities/Search")]
        public IActionResult CreateSearchEntities([FromBody] UserEntity userData)
        {
            if (null == userData)
            {
                throw new ParameterException("Invalid input; data is null ", "CreateSearchEntities");
            }

            CVWebHandlerCommServe objCVHandler = new CVWebHandlerCommServe();
            objCVHandler.CreateSearchEntities(userData);

            return Ok();
        }

        /// <summary>
        /// Two headers steer the output. EnumNames=1 makes this action serialize the result itself,
        /// and Accept then chooses JSON or XML for that string; without EnumNames the object is
        /// returned as usual.
        /// </summary>
        [HttpGet("Entities/Search")]
        public IActionResult GetEntities()
        {
            int getEnumNames = GetConvertHeaderValue<int>("EnumNames", 0, "GetEntities");
            string acceptType = GetConvertHeaderValue<string>("Accept", "application/xml", "GetEntities");
            // name is read without a fallback argument, unlike the parameters read after it.
            string name = GetConvertParameter<string>("name", "GetEntities");

            // UrlDecode turns %xx escapes and '+' into characters, so 'my+vm%21' is searched as
            // 'my vm!'. A value that decodes to an empty string is rejected with
            // ParameterException.
            var urlDecoded = System.Web.HttpUtility.UrlDecode(name);

            Logger.Write(Severity.verbose, "Searching for : [" + urlDecoded + "]", "GetEntities");

            if (urlDecoded == string.Empty)
            {
                throw new ParameterException("Value is Empty", "GetEntities");
            }

            GlobalEntitySearchResp globalEntitySearchResp = new GlobalEntitySearchResp();

            // Paging starts at page 0 with 5 results per page unless pageNum or pageSize is given.
            // exactMatch, detailedProperty and isMultiCommcellSearch are passed as integers that
            // fall back to 0.
            string entityType = GetConvertParameter<string>("entityType", "", "GetEntities");
            int pageNum = GetConvertParameter<int>("pageNum", 0, "GetEntities");
            int pageSize = GetConvertParameter<int>("pageSize", 5, "GetEntities");
            int exactMatch = GetConvertParameter<int>("exactMatch", 0, "GetEntities");
            int detailedProperty = GetConvertParameter<int>("detailedProperty", 0, "GetEntities");
            int isMultiCommcellSearch = GetConvertParameter<int>("isMultiCommcellSearch", 0, "GetEntities");
            string guid = GetConvertParameter<string>("commcellGuid", "", "GetEntities");

            // Only the guid is set on the commcell entity, and an empty guid is passed through as
            // is.
            CommCellEntity commcellEntity = new CommCellEntity() { csGUID = guid };

            // The session user id goes with the search, so the handler receives the signed-in user
            // rather than a caller-chosen one.
            globalEntitySearchResp = new CVWebHandlerCommServe().GetEntities(urlDecoded, entityType,
                pageNum, pageSize, detailedProperty, commcellEntity, LoggedInUserId, exactMatch, isMultiCommcellSearch);

            // With EnumNames equal to 1, the result is encoded here to a string that writes enum
            // values as their best names. An Accept value containing application/json anywhere,
            // for example 'application/json, text/plain', picks the JSON encoder. Anything else,
            // including the application/xml fallback, picks XML. The string is then returned
            // through Ok.
            if (getEnumNames == 1)
            {
                string res;

                if (acceptType.Contains("application/json"))
                {
                    res = XmlManagedMsg.JsonEncoder.encode(globalEntitySearchResp, writeEnums: false, fromEnumsToBestName: true, true);
                }
                else
                {
                    res = XmlManagedMsg.XMLEncoder.encode(globalEntitySearchResp, fromEnumsToBestName: true);
                }

                return Ok(res);
            }


            // Without the header, the object is left to the normal output formatters.
            return Ok(globalEntitySearchResp);
        }

        [HttpGet("Entities")]
        public IActionResult GetSearchEntitiesList()
        {
            int getEnumNames = GetConvertHeaderValue<int>("EnumNames", 0, "GetSearchEntitiesList");
            string acceptType = GetConvertHeaderValue<string>("Accept", "application/xml", "GetSearchEntitiesList");

            GlobalEntitySearchResp globalEntitySearchResp = new GlobalEntitySearchResp();

            var userGUID = GetConvertParameter<string>("userGUID", string.Empty, "GetSearchEntitiesList");
            var userId = GetConvertParameter<int>("userId", 0, "GetSearchEntitiesList");

            // At least one identifier is required, either a non-empty userGUID or a non-zero
            // userId. An empty userGUID with userId 0 is rejected. An empty userGUID with userId 7
            // goes on, and so does any non-empty guid whatever userId holds.
            if (!(userGUID != string.Empty && userGUID != null))
            {
                if (userId == 0)
                {
                    throw new ParameterException("One among userGUID/userId is Empty", "GetSearchEntitiesList");
                }
            }

            // Same paging fallbacks as GetEntities: page 0 and 5 per page.
            string entityType = GetConvertParameter<string>("entityType", "", "GetSearchEntitiesList");
            int pageNum = GetConvertParameter<int>("pageNum", 0, "GetSearchEntitiesList");
            int pageSize = GetConvertParameter<int>("pageSize", 5, "GetSearchEntitiesList");
            int detailedProperty = GetConvertParameter<int>("detailedProperty", 0, "GetSearchEntitiesList");
            string guid = GetConvertParameter<string>("commcellGuid", "", "GetSearchEntitiesList");

            CommCellEntity commcellEntity = new CommCellEntity() { csGUID = guid };

            // Unlike GetEntities, this passes the caller-supplied userGUID and userId instead of
            // the session user id.
            globalEntitySearchResp = new CVWebHandlerCommServe().GetEntitiesList(entityType,
                pageNum, pageSize, detailedProperty, commcellEntity, userGUID, userId);

            // Same EnumNames and Accept encoding choice as in GetEntities.
            if (getEnumNames == 1)
            {
                string res;

                if (acceptType.Contains("application/json"))
                {
                    res = XmlManagedMsg.JsonEncoder.encode(globalEntitySearchResp, writeEnums: false, fromEnumsToBestName: true, true);
                }
                else
                {
                    res = XmlManagedMsg.XMLEncoder.encode(globalEntitySearchResp, fromEnumsToBestName: true);
                }

                return Ok(res);
            }


            return Ok(globalEntitySearchResp);
        }

        /// <summary>
        /// Takes no input and returns the handler's default currency result.
        /// </summary>
        [HttpPost("GetDefaultCurrency")]
        public IActionResult GetDefaultCurrency()
        {
            CVWebHandlerCommServe objCVHandler = new CVWebHandlerCommServe();
            var processingInfoObj = objCVHandler.GetDefaultCurrency();

            return Ok(processingInfoObj);
        }

        [HttpGet("CommServ/Entity/Exists")]
        public IActionResult IsEntityExists()
        {
            // typeId is converted to the EntityType enum and then to its integer value for the
            // handler. Neither this read nor the name read gives a fallback value.
            int type = (int)GetConvertParameter<EntityType>("typeId", "IsEntityExists");
            string name = GetConvertParameter<string>("name", "IsEntityExists");
            CVWebHandlerCommServe objCVHandler = new CVWebHandlerCommServe();
            var processingInfoObj = objCVHandler.IsEntityExists(type, name);

            return Ok(processingInfoObj);
        }

        [HttpPost("CheckPermissionAssocToEntity")]
        public IActionResult CheckPermissionAssocToEntity()
        {
            // The three values are read without fallbacks, and the handler takes them in the order
            // permission, entity type, entity id.
            int permId = GetConvertParameter<int>("permId", "CheckPermissionAssocToEntity");
            int entityId = GetConvertParameter<int>("entityId", "CheckPermissionAssocToEntity");
            EntityType entityType = GetConvertParameter<EntityType>("entityType", "CheckPermissionAssocToEntity");
            CVWebHandlerCommServe cvwebhandler = new CVWebHandlerCommServe();
            var processingInfoObj = cvwebhandler.CheckPermissionAssocToEntity(permId, entityType, entityId);

            return Ok(processingInfoObj);
        }

        /// <summary>
        /// GET reuses the certificate handler with a request whose operation is fixed to ldap, so
        /// it returns what a POST carrying that operation would get.
        /// </summary>
        [HttpGet("CommServ/Certificates")]
        public IActionResult GetCertificates()
        {
            Logger.Write(Severity.verbose, "Processing input request for GET /CommServ/Certificates",
                "GetCertificates");

            var cvwebhandlerObj = new CVWebHandlerCommServe();
            var operation = new GuiServerMsg.CertificateReq() { operation = GuiServerMsg.Operation.ldap };
            var procObj = cvwebhandlerObj.ProcessRequestForCertificateOperations(operation, LoggedInUserId, CurrentLocaleId);

            return Ok(procObj);
        }

        /// <summary>
        /// The posted CertificateReq picks the operation itself, and the call also carries the
        /// session user and locale.
        /// </summary>
        [HttpPost("CommServ/Certificates")]
        public IActionResult PerformCertificateOperations([FromBody] GuiServerMsg.CertificateReq request)
        {
            Logger.Write(Severity.verbose, "Processing input request for POST /CommServ/Certificates",
                "PerformCertificateOperations");

            var cvwebhandlerObj = new CVWebHandlerCommServe();

            var procObj = cvwebhandlerObj.ProcessRequestForCertificateOperations(request, LoggedInUserId, CurrentLocaleId);

            return Ok(procObj);
        }

        /// <summary>
        /// GET builds an empty GetSMTPInfoReq. The POST and test endpoints below pass their own
        /// request types to the same ProcessRequestForEmailConfiguration name, also with the
        /// session user and locale.
        /// </summary>
        [HttpGet("CommServ/EmailConfiguration")]
        public IActionResult GetEmailConfiguration()
        {
            Logger.Write(Severity.verbose, "Processing input request for GET /CommServ/EmailConfiguration",
                "GetEmailConfiguration");

            var cvwebhandlerObj = new CVWebHandlerCommServe();
            var req = new AppMsg.GetSMTPInfoReq();

            var procObj = cvwebhandlerObj.ProcessRequestForEmailConfiguration(req, LoggedInUserId, CurrentLocaleId);

            return Ok(procObj);
        }

        /// <summary>
        /// Sends the SetSMTPInfo body through the shared email configuration call.
        /// </summary>
        [HttpPost("CommServ/EmailConfiguration")]
        public IActionResult SetEmailConfiguration([FromBody] AppMsg.SetSMTPInfo request)
        {
            Logger.Write(Severity.verbose, "Processing input request for POST /CommServ/EmailConfiguration",
                "SetEmailConfiguration");

            var cvwebhandlerObj = new CVWebHandlerCommServe();

            var procObj = cvwebhandlerObj.ProcessRequestForEmailConfiguration(request, LoggedInUserId, CurrentLocaleId);

            return Ok(procObj);
        }

        /// <summary>
        /// Sends a SendTestMailReq through the same call; the body type alone separates it from the
        /// set request.
        /// </summary>
        [HttpPost("CommServ/EmailConfiguration/Action/Test")]
        public IActionResult TestEmailConfiguration([FromBody] AppMsg.SendTestMailReq request)
        {
            Logger.Write(Severity.verbose, "Processing input request for POST /CommServ/EmailConfiguration/Action/Test",
                        "TestEmailConfiguration");

            var cvwebhandlerObj = new CVWebHandlerCommServe();

            var procObj = cvwebhandlerObj.ProcessRequestForEmailConfiguration(request, LoggedInUserId, CurrentLocaleId);

            return Ok(procObj);
        }

        /// <summary>
        /// Reads the email server details through a separate handler method that takes no user or
        /// locale. The POST on this route writes through the database context instead.
        /// </summary>
        [HttpGet("EmailServer")]
        public IActionResult GetEmailServerDetails()
        {
            CVWebHandlerCommServe cvwebhandler = new CVWebHandlerCommServe();
            var getSMTPConfigResp = cvwebhandler.GetEmailServerDetails();

            return Ok(getSMTPConfigResp);
        }

        /// <summary>
        /// GET sends an empty GetSNMPV3ConfigReq to the shared SNMP handler call; the POST below
        /// sends its body through the same name.
        /// </summary>
        [HttpGet("CommServ/SNMPV3Configuration")]
        public IActionResult GetSNMPV3Configuration()
        {
            Logger.Write(Severity.verbose, "Processing input request for GET /CommServ/SNMPV3Configuration",
                "GetSNMPV3Configuration");

            var cvwebhandlerObj = new CVWebHandlerCommServe();
            var request = new AppMsg.GetSNMPV3ConfigReq();

            var procObj = cvwebhandlerObj.ProcessRequestForSNMPV3Configuration(request, LoggedInUserId, CurrentLocaleId);

            return Ok(procObj);
        }

        /// <summary>
        /// Body goes through the same SNMPV3 call as the GET, with session user and locale.
        /// </summary>
        [HttpPost("CommServ/SNMPV3Configuration")]
        public IActionResult SetSNMPV3Configuration([FromBody] AppMsg.SetSNMPV3ConfigReq request)
        {
            Logger.Write(Severity.verbose, "Processing input request for POST /CommServ/SNMPV3Configuration",
                "SetSNMPV3Configuration");

            var cvwebhandlerObj = new CVWebHandlerCommServe();

            var procObj = cvwebhandlerObj.ProcessRequestForSNMPV3Configuration(request, LoggedInUserId, CurrentLocaleId);

            return Ok(procObj);
        }

        /// <summary>
        /// GET sends an empty details request to GetCommserveSoftwareCache.
        /// </summary>
        [HttpGet("CommServ/AddRemoveSoftware/CommserveSoftwareCache")]
        public IActionResult GetCommserveSoftwareCache()
        {
            Logger.Write(Severity.verbose, "Processing input request for GET CommserveSoftwareCache",
                "GetCommserveSoftwareCache");

            var cvwebhandlerObj = new CVWebHandlerCommServe();
            var request = new EVGuiMsg.GetCommserveSoftwareCacheDetailsReq();

            var procObj = cvwebhandlerObj.GetCommserveSoftwareCache(request, LoggedInUserId, CurrentLocaleId);

            return Ok(procObj);
        }

        /// <summary>
        /// The generic arguments name the request type and the response type the handler should
        /// produce. Set endpoints like this one expect a CVGuiMsg.GenericResp back.
        /// </summary>
        [HttpPost("CommServ/AddRemoveSoftware/CommserveSoftwareCache")]
        public IActionResult SetCommserveSoftwareCache([FromBody] EVGuiMsg.SetCommserveSoftwareCacheDetailsReq request)
        {
            Logger.Write(Severity.verbose, "Processing input request for POST CommserveSoftwareCache",
                "SetCommserveSoftwareCache");

            var cvwebhandlerObj = new CVWebHandlerCommServe();

            var procObj = cvwebhandlerObj.ProcessRequest
                <EVGuiMsg.SetCommserveSoftwareCacheDetailsReq, CVGuiMsg.GenericResp>
                (request, LoggedInUserId, CurrentLocaleId);

            return Ok(procObj);
        }

        /// <summary>
        /// An empty GetBlackListClientReq asks for the excluded machines; the response type
        /// argument is GetBlackListClientResp.
        /// </summary>
        [HttpGet("CommServ/AddRemoveSoftware/ExcludedMachines")]
        public IActionResult GetExcludedMachines()
        {
            Logger.Write(Severity.verbose, "Processing input request for GET ExcludedMachines",
                "GetExcludedMachines");

            var cvwebhandlerObj = new CVWebHandlerCommServe();
            var request = new TMMsgMsg.GetBlackListClientReq();

            var procObj = cvwebhandlerObj.ProcessRequest
                <TMMsgMsg.GetBlackListClientReq, TMMsgMsg.GetBlackListClientResp>
                (request, LoggedInUserId, CurrentLocaleId);

            return Ok(procObj);
        }

        /// <summary>
        /// Body is forwarded with GenericResp as the expected response type.
        /// </summary>
        [HttpPost("CommServ/AddRemoveSoftware/ExcludedMachines")]
        public IActionResult SetExcludedMachines([FromBody] TMMsgMsg.SetBlackListClientReq request)
        {
            Logger.Write(Severity.verbose, "Processing input request for POST ExcludedMachines",
                "SetExcludedMachines");

            var cvwebhandlerObj = new CVWebHandlerCommServe();

            var procObj = cvwebhandlerObj.ProcessRequest
                <TMMsgMsg.SetBlackListClientReq, CVGuiMsg.GenericResp>
                (request, LoggedInUserId, CurrentLocaleId);

            return Ok(procObj);
        }


        /// <summary>
        /// GET sends an empty GetAuditTrailInfoRequest with the session user and locale.
        /// </summary>
        [HttpGet("CommServ/AuditTrail")]
        public IActionResult GetAuditTrail()
        {
            Logger.Write(Severity.verbose, "Processing request for GET AuditTrail.", "GetAuditTrail");

            var cvwebhandlerObj = new CVWebHandlerCommServe();
            var request = new GetAuditTrailInfoRequest();

            var procObj = cvwebhandlerObj.GetAuditTrail(request, LoggedInUserId, CurrentLocaleId);

            return Ok(procObj);
        }

        /// <summary>
        /// The SetAuditTrailInfoRequest body goes to SetAuditTrail unchanged.
        /// </summary>
        [HttpPost("CommServ/AuditTrail")]
        public IActionResult SetAuditTrail([FromBody] SetAuditTrailInfoRequest request)
        {
            Logger.Write(Severity.verbose, "Processing input request for POST AuditTrail.", "SetAuditTrail");


            var cvwebhandlerObj = new CVWebHandlerCommServe();
            var procObj = cvwebhandlerObj.SetAuditTrail(request, LoggedInUserId, CurrentLocaleId);

            return Ok(procObj);
        }

        /// <summary>
        /// Empty GetUpdateAgentInfoReq, typed to return GetUpdateAgentInfoRsp.
        /// </summary>
        [HttpGet("CommServ/AddRemoveSoftware/RemoteSoftwareCache")]
        public IActionResult GetRemoteSoftwareCache()
        {
            Logger.Write(Severity.verbose, "Processing request for GET RemoteSoftwareCache.", "GetRemoteSoftwareCache");

            var cvwebhandlerObj = new CVWebHandlerCommServe();
            var request = new EVGuiMsg.GetUpdateAgentInfoReq();

            var procObj = cvwebhandlerObj.ProcessRequest
                <EVGuiMsg.GetUpdateAgentInfoReq, EVGuiMsg.GetUpdateAgentInfoRsp>
                (request, LoggedInUserId, CurrentLocaleId);

            return Ok(procObj);
        }

        /// <summary>
        /// Body is forwarded with GenericResp as the expected response type.
        /// </summary>
        [HttpPost("CommServ/AddRemoveSoftware/RemoteSoftwareCache")]
        public IActionResult SetRemoteSoftwareCache([FromBody] EVGuiMsg.SetUpdateAgentInfoReq request)
        {
            Logger.Write(Severity.verbose, "Processing input request for POST RemoteSoftwareCache.",
                "SetRemoteSoftwareCache");

            var cvwebhandlerObj = new CVWebHandlerCommServe();

            var procObj = cvwebhandlerObj.ProcessRequest
                <EVGuiMsg.SetUpdateAgentInfoReq, CVGuiMsg.GenericResp>
                (request, LoggedInUserId, CurrentLocaleId);

            return Ok(procObj);
        }

        /// <summary>
        /// GET sends an empty GetCustomCalendarInfoRequest.
        /// </summary>
        [HttpGet("CommServ/CustomCalendar")]
        public IActionResult GetCustomCalendar()
        {
            Logger.Write(Severity.verbose, "Processing request for GET CustomCalendar.",
                "GetCustomCalendar");

            var cvwebhandlerObj = new CVWebHandlerCommServe();
            var request = new GetCustomCalendarInfoRequest();

            var procObj = cvwebhandlerObj.GetCustomCalendar(request, LoggedInUserId, CurrentLocaleId);

            return Ok(procObj);
        }

        /// <summary>
        /// The SetCustomCalendarInfoRequest body is forwarded unchanged.
        /// </summary>
        [HttpPost("CommServ/CustomCalendar")]
        public IActionResult SetCustomCalendar([FromBody] SetCustomCalendarInfoRequest request)
        {
            Logger.Write(Severity.verbose, "Processing input request for POST CustomCalendar.",
                "SetCustomCalendar");

            var cvwebhandlerObj = new CVWebHandlerCommServe();
            var procObj = cvwebhandlerObj.SetCustomCalendar(request, LoggedInUserId, CurrentLocaleId);

            return Ok(procObj);
        }

        [HttpGet("CommServ/DataInterfacePairs")]
        public IActionResult GetDataInterfacePairs()
        {
            Logger.Write(Severity.verbose, "Processing input request for GET DataInterfacePairs.",
                "GetDataInterfacePairs");

            // ClientId falls back to 0 and is cast to ulong for the request field.
            int clientId = GetConvertParameter<int>("ClientId", 0, "GetDataInterfacePairs");
            var request = new EVGuiMsg.GetArchPipeLineListForClientReq() { clientId = (ulong)clientId };
            var cvwebhandlerObj = new CVWebHandlerCommServe();

            var procObj = cvwebhandlerObj.ProcessRequest
                <EVGuiMsg.GetArchPipeLineListForClientReq, EVGuiMsg.GetArchPipeLineListForClientResp>
                (request, LoggedInUserId, CurrentLocaleId);

            return Ok(procObj);
        }

        /// <summary>
        /// Body is forwarded with GenericResp as the expected response type.
        /// </summary>
        [HttpPost("CommServ/DataInterfacePairs")]
        public IActionResult SetDataInterfacePairs([FromBody] EVGuiMsg.SetArchPipeLineListForClientReq request)
        {
            Logger.Write(Severity.verbose, "Processing input request for POST DataInterfacePairs.",
                "SetDataInterfacePairs");

            var cvwebhandlerObj = new CVWebHandlerCommServe();

            var procObj = cvwebhandlerObj.ProcessRequest
                <EVGuiMsg.SetArchPipeLineListForClientReq, CVGuiMsg.GenericResp>
                (request, LoggedInUserId, CurrentLocaleId);

            return Ok(procObj);
        }
        [HttpGet("v2/CommServ/DataInterfacePairs")]
        public IActionResult GetDataInterfacePairsConfiguration()
        {
            // Each side of the pair needs a client id or a client group id. For example,
            // SourceClientId=5 with DestClientGroupId=3 passes, while a request with both source
            // values 0 fails with 400 before any handler runs.
            Logger.Write(Severity.verbose, "Processing input request for GET DataInterfacePairs.",
                "GetDataInterfacePairsConfiguration");
            EVGuiMsg.IdName source_client;
            source_client = new EVGuiMsg.IdName();
            // Client ids are read as unsigned values and group ids as int, all with fallback 0.
            source_client.id=GetConvertParameter<UInt32>("SourceClientId", 0, "GetDataInterfacePairsConfiguration");
            EVGuiMsg.IdName Destination_client;
            Destination_client = new EVGuiMsg.IdName();
            Destination_client.id = GetConvertParameter<uint>("DestClientId", 0, "GetDataInterfacePairsConfiguration");
            int sourceClientGroup, destClientGroup;
            sourceClientGroup = GetConvertParameter<int>("SourceClientGroupId", 0, "GetDataInterfacePairsConfiguration");
            destClientGroup = GetConvertParameter<int>("DestClientGroupId", 0, "GetDataInterfacePairsConfiguration");

            // One error body serves both checks, with only its message changing. It travels inside
            // the HandlerException with status 400.
            ApiMsg.GenericResp genericResp= new ApiMsg.GenericResp(){errorCode=87,errorMessage=""};
            if(source_client.id==0 && sourceClientGroup==0)
            {
                genericResp.errorMessage = "Please provide either source ClientId or ClientGroupId";
                throw new HandlerException(HttpStatusCode.BadRequest, genericResp, "Please provide either source ClientId or ClientGroupId", "GetDataInterfacePairsConfiguration");
            }
            if(Destination_client.id==0 && destClientGroup==0)
            {
                genericResp.errorMessage= "Please provide either destination ClientId or ClientGroupId";
                throw new HandlerException(HttpStatusCode.BadRequest, genericResp,"Please provide either destination ClientId or ClientGroupId", "GetDataInterfacePairsConfiguration");
            }
            // Both client ids and both group ids go into one pair, so a side given only by group
            // keeps client id 0.
            EVGuiMsg.ArchPipeLineInfo archPipeLineInfo = new EVGuiMsg.ArchPipeLineInfo() {
                client1 = source_client, client2 = Destination_client, srcGroupId = sourceClientGroup, destGroupId = destClientGroup
            };
            var request = new EVGuiMsg.GetArchPipeLineListForClientPairReq() { pair= archPipeLineInfo };
            var cvwebhandlerObj = new CVWebHandlerCommServe();

            // Returns the same response type as the older DataInterfacePairs GET, but asks by
            // client pair instead of a single client.
            var procObj = cvwebhandlerObj.ProcessRequest<EVGuiMsg.GetArchPipeLineListForClientPairReq, EVGuiMsg.GetArchPipeLineListForClientResp>
                (request, LoggedInUserId, CurrentLocaleId);

            return Ok(procObj);
        }

        [HttpGet("CommServ/DataInterfacePairs/HostInterfaces")]
        public IActionResult GetHostInterfaces()
        {
            Logger.Write(Severity.verbose, "Processing request for GET HostInterfaces.",
                "GetHostInterfaces");

            // hostId is read as a string and converted by CVWebUtil.GetConvertedClientEntity; an
            // absent value reaches that converter as an empty string.
            CvEntitiesMsg.ClientEntity clientEntity = GALLANIX.WebServer.Services.CVWebUtil.GetConvertedClientEntity(GetConvertParameter<string>("hostId", string.Empty));
            var request = new EVGuiMsg.GetHostInterfacesReq() { client = clientEntity };
            var cvwebhandlerObj = new CVWebHandlerCommServe();

            var procObj = cvwebhandlerObj.GetHostInterfaces(request, LoggedInUserId, CurrentLocaleId);

            return Ok(procObj);
        }

        /// <summary>
        /// GET and POST both call ProcessRequestForFTPServerConfiguration with the same request
        /// type; GET sends a fresh ReportSettingReq.
        /// </summary>
        [HttpGet("CommServ/FTPServerConfiguration")]
        public IActionResult GetFTPServerConfiguration()
        {
            Logger.Write(Severity.verbose, "Processing request for GET FTPServerConfiguration.",
                "GetFTPServerConfiguration");

            var cvwebhandlerObj = new CVWebHandlerCommServe();
            var request = new EVGuiMsg.ReportSettingReq();

            var procObj = cvwebhandlerObj.ProcessRequestForFTPServerConfiguration
                                (request, LoggedInUserId, CurrentLocaleId);

            return Ok(procObj);
        }

        /// <summary>
        /// The posted ReportSettingReq goes through the same call as the GET.
        /// </summary>
        [HttpPost("CommServ/FTPServerConfiguration")]
        public IActionResult SetFTPServerConfiguration([FromBody] EVGuiMsg.ReportSettingReq request)
        {
            Logger.Write(Severity.verbose, "Processing input request for POST FTPServerConfiguration.",
                "SetFTPServerConfiguration");

            var cvwebhandlerObj = new CVWebHandlerCommServe();

            var procObj = cvwebhandlerObj.ProcessRequestForFTPServerConfiguration
                                (request, LoggedInUserId, CurrentLocaleId);

            return Ok(procObj);
        }
        /// <summary>
        /// GET sends an empty GetJobManagementSettingsRequest.
        /// </summary>
        [HttpGet("CommServ/JobManagementSetting")]
        public IActionResult GetJobManagementSetting()
        {
            Logger.Write(Severity.verbose, "Processing request for GET JobManagementSetting.",
                "GetJobManagementSetting");

            var cvwebhandlerObj = new CVWebHandlerCommServe();
            var request = new AppMsg.GetJobManagementSettingsRequest();

            var procObj = cvwebhandlerObj.GetJobManagementSetting(request, LoggedInUserId, CurrentLocaleId);

            return Ok(procObj);
        }
        /// <summary>
        /// Body is forwarded to SetJobManagementSetting with session user and locale.
        /// </summary>
        [HttpPost("CommServ/JobManagementSetting")]
        public IActionResult SetJobManagementSetting([FromBody] AppMsg.SetJobManagementSettingsRequest request)
        {
            Logger.Write(Severity.verbose, "Processing input request for POST JobManagementSetting.",
                "SetJobManagementSetting");

            var cvwebhandlerObj = new CVWebHandlerCommServe();
            var procObj = cvwebhandlerObj.SetJobManagementSetting(request, LoggedInUserId, CurrentLocaleId);

            return Ok(procObj);
        }

        [HttpGet("CommServ/MetricsReporting")]
        public IActionResult GetMetricsReporting()
        {
            Logger.Write(Severity.verbose, "Processing request for GET MetricsReporting.",
                "GetMetricsReporting");

            // isPrivateCloud falls back to false. The commcell entity is fixed to id 2 with type
            // commcell rather than taken from the request.
            bool isPrivateCloud = GetConvertParameter<bool>("isPrivateCloud", false, "GetMetricsReporting");
            var request = new EVGuiMsg.GetCommServeSurveyConfigurationReq()
            {
                isPrivateCloud = isPrivateCloud,
                commCell = new CommCellEntity() { commCellId = 2, _type_ = EntityType.commcell }
            };

            var cvwebhandlerObj = new CVWebHandlerCommServe();
            var procObj = cvwebhandlerObj.ProcessRequest
                <EVGuiMsg.GetCommServeSurveyConfigurationReq, EVGuiMsg.GetCommServeSurveyConfigurationResp>
                (request, LoggedInUserId, CurrentLocaleId);

            return Ok(procObj);
        }
        /// <summary>
        /// Body is forwarded with GenericResp as the expected response type.
        /// </summary>
        [HttpPost("CommServ/MetricsReporting")]
        public IActionResult SetMetricsReporting([FromBody] EVGuiMsg.SetCommServeSurveyConfigurationReq request)
        {
            Logger.Write(Severity.verbose, "Processing input request for POST MetricsReporting.",
                "SetMetricsReporting");

            var cvwebhandlerObj = new CVWebHandlerCommServe();
            var procObj = cvwebhandlerObj.ProcessRequest
                <EVGuiMsg.SetCommServeSurveyConfigurationReq, CVGuiMsg.GenericResp>
                (request, LoggedInUserId, CurrentLocaleId);

            return Ok(procObj);
        }
        [HttpGet("CommServ/WebServerConfiguration")]
        public IActionResult GetWebServerConfiguration()
        {
            Logger.Write(Severity.verbose, "Processing request for GET WebServerConfiguration.",
                "GetWebServerConfiguration");

            // The type argument tells the shared web server configuration call whether this is a
            // get or a set request.
            var request = new AppMsg.GetWebServerConfigReq();
            var cvwebhandlerObj = new CVWebHandlerCommServe();

            var procObj = cvwebhandlerObj.ProcessRequestForWebServerConfiguration
                <AppMsg.GetWebServerConfigReq>
                (request, LoggedInUserId, CurrentLocaleId);

            return Ok(procObj);
        }

        /// <summary>
        /// Same call as the GET, typed with the set request.
        /// </summary>
        [HttpPost("CommServ/WebServerConfiguration")]
        public IActionResult SetWebServerConfiguration([FromBody] AppMsg.SetWebServerConfigReq request)
        {
            Logger.Write(Severity.verbose, "Processing input request for POST WebServerConfiguration.",
                "SetWebServerConfiguration");

            var cvwebhandlerObj = new CVWebHandlerCommServe();

            var procObj = cvwebhandlerObj.ProcessRequestForWebServerConfiguration
                <AppMsg.SetWebServerConfigReq>
                (request, LoggedInUserId, CurrentLocaleId);

            return Ok(procObj);
        }

        [HttpGet("CommServ/FTPServicePack")]
        public IActionResult GetFTPServicePack()
        {
            Logger.Write(Severity.verbose, "Processing request for GET /CommServ/FTPServicePack", "GetFTPServicePack");

            // ReleaseName falls back to '11.0.0' when absent and is sent as RelName.
            string releaseName = GetConvertParameter("ReleaseName", "11.0.0", "GetFTPServicePack");
            var req = new EVGuiMsg.GetFTPServicePackInfoReq() { RelName = releaseName };

            var cvwebhandlerObj = new CVWebHandlerCommServe();
            var procObj = cvwebhandlerObj.GetFTPServicePack(req, LoggedInUserId, CurrentLocaleId);

            return Ok(procObj);
        }
        /// <summary>
        /// Uses CVWebHandlerCommon rather than the commcell handler, and the leading '/' makes this
        /// route absolute.
        /// </summary>
        [HttpGet("/CommServ/locales")]
        public IActionResult GetLocaleList()
        {
            var cvwebhandlerObj = new CVWebHandlerCommon();
            var localeResp = cvwebhandlerObj.GetLocaleList(LoggedInUserId, CurrentLocaleId);
            return Ok(localeResp);
        }

        [HttpGet("CommServ")]
        public IActionResult GetCSVersionInfo()
        {
            // Reads commcell info through the database context. Any exception is logged and
            // rethrown as a HandlerException carrying its message, the same pattern the next two
            // endpoints use.
            Logger.Write(Severity.verbose, "Processing request for GET /CommServ", "GetCSVersionInfo");
            Object cvCommcellinfo = null;

            try
            {
                cvCommcellinfo = commServContext.GetCommcellInfo();
            }
            catch (Exception ex)
            {
                Logger.Write(Severity.error, ex, "GetCSVersionInfo");
                throw new HandlerException(HandlerError.HandlerError, 1, ex.Message, null, "GetCSVersionInfo");
            }

            return Ok(cvCommcellinfo);
        }

        [HttpGet("commserv/appliancetype")]
        public IActionResult GetCSApplianceType()
        {
            // Passes the session user id to the context call.
            Logger.Write(Severity.verbose, "Processing request for GET /commserv/appliancetype", "GetCSApplianceType");

            Object csApplianceType = null;

            try
            {
                csApplianceType = commServContext.GetCSApplianceType(LoggedInUserId);
            }
            catch (Exception ex)
            {
                Logger.Write(Severity.error, ex, "GetCSApplianceType");
                throw new HandlerException(HandlerError.HandlerError, 1, ex.Message, null, "GetCSApplianceType");
            }

            return Ok(csApplianceType);
        }

        [HttpGet("commserv/consoleParams")]
        public IActionResult GetConsoleParam()
        {
            Logger.Write(Severity.verbose, "Processing request for GET /commserv/consoleParams",
                "GetConsoleParam");

            ConsoleParamsRes consoleParamsObj = null;
            // paramName falls back to an empty string. The lookup uses the trimmed name under the
            // fixed id 2 and the CommServDB.Console section, but the reply echoes the name as
            // received, so ' Foo ' is looked up as 'Foo' and returned as ' Foo '.
            string paramName = GetConvertParameter("paramName", string.Empty, "GetConsoleParam");

            try
            {
                consoleParamsObj = new ConsoleParamsRes()
                {
                    consoleParam = new CvEntitiesMsg.NameValue()
                    {
                        name = paramName,
                        value = commServContext.GetAdvanceClientSettings(2, paramName.Trim(), "CommServDB.Console")
                    }
                };

            }
            catch (Exception ex)
            {
                Logger.Write(Severity.error, ex, "GetConsoleParam");
                throw new HandlerException(HandlerError.HandlerError, 1, ex.Message, null, "GetConsoleParam");
            }

            return Ok(consoleParamsObj);
        }

        [HttpPost("CommServ/DRBackup")]
        public IActionResult PerformDRBackup([FromBody] TMMsgMsg.CommcellDRBackupReq request)
        {
            // Checks run in order: a null body, then unknown_backup, then any level other than
            // full_backup or synth_full_backup, each giving 400. Testing unknown_backup first
            // gives it its own message, while every other unsupported level gets 'Not Supported'.
            string errorMessage = string.Empty;

            Logger.Write(Severity.verbose, "Processing request for POST /CommServ/DRBackup",
                "PerformDRBackup");

            if (null == request)
            {
                Logger.Write(Severity.error, "Unsupported input xml passed.",
                                "PerformDRBackup");
                throw new HandlerException(HttpStatusCode.BadRequest,
                    "Unsupported input xml passed.");
            }
            if (request.backupType == BackupLevel.unknown_backup)
            {
                errorMessage = "Backup Level passed is Incorrect";
                Logger.Write(Severity.error, errorMessage,
                                "PerformDRBackup");
                throw new HandlerException(HttpStatusCode.BadRequest,
                                errorMessage);
            }

            if (request.backupType != BackupLevel.full_backup && request.backupType != BackupLevel.synth_full_backup)
            {
                errorMessage = "Backup Level Not Supported for DR Backup";
                Logger.Write(Severity.error, errorMessage,
                                "PerformDRBackup");
                throw new HandlerException(HttpStatusCode.BadRequest,
                                errorMessage);
            }

            var cvwebhandlerObj = new CVWebHandlerCommServe();

            return Ok(cvwebhandlerObj.PerformDRBackup(request, LoggedInUserId, CurrentLocaleId));
        }

        [HttpPost("CommServ/GlobalParams")]
        public IActionResult GetGlobalParams([FromBody] ApiMsg.GetGlobalParamsRequest requestObj)
        {
            // A POST whose body carries the globalParamsRequestList, as MobileConfigurations
            // builds it. The body goes straight to the handler with session user and locale.
            var cvwebhandlerObj = new CVWebHandlerCommServe();
            return Ok(cvwebhandlerObj.GetGlobalParams(requestObj, LoggedInUserId, CurrentLocaleId));
        }

        [HttpPost("CommServ/AdditionalSettings")]
        public IActionResult GetAdditionalSettings([FromBody] ApiMsg.GetAdditionalSettingsRequest request)
        {
            // The entity in the posted body is replaced with the fixed entityType 3 and entityId 2
            // before the handler call, so any entity the caller sent has no effect.
            request.entity = new GenericEntity { entityType = 3, entityId = 2 };

            var cvwebhandlerObj = new CVWebHandlerCommServe();
            return Ok(cvwebhandlerObj.GetCommCellAdditionalSettings(request, LoggedInUserId, CurrentLocaleId));
        }

        [HttpGet("CommcellRegistrationInformation")]
        public IActionResult GetLicenseAndRegistrationInfo()
        {
            // Uses the three-value session lookup, and only the user id is passed to the handler.
            int loggedInUserId;
            Guid loggedInUserGuid;
            string loggedInUserName;
            WebSessionInfo.GetLoggedInUserInfo(out loggedInUserGuid, out loggedInUserId, out loggedInUserName);

            var cvwebhandlerObj = new CVWebHandlerCommServe();
            var commcellLicenseInfo = cvwebhandlerObj.GetLicenseAndRegistrationInfo(loggedInUserId);
            return Ok(commcellLicenseInfo);
        }
        [HttpGet("CommServ/LicenseUsage")]
        public IActionResult GetLicenseUsageInfo()
        {
            // Sends an empty LicenseUsageInfoReq, and the handler call takes no user arguments.
            TMMsgMsg.LicenseUsageInfoReq request = new TMMsgMsg.LicenseUsageInfoReq();
            int loggedInUserId;
            Guid loggedInUserGuid;
            string loggedInUserName;
            WebSessionInfo.GetLoggedInUserInfo(out loggedInUserGuid, out loggedInUserId, out loggedInUserName);

            var cvwebhandlerObj = new CVWebHandlerCommServe();
            var licenseUsageResponse = cvwebhandlerObj.GetLicenseUsageInfo(request);
            return Ok(licenseUsageResponse);
        }

        [HttpPut("License/MetallicEula")]
        public IActionResult SetMetallicEulaInfo([FromBody] TMMsgMsg.SetMetallicEulaInfoReq request)
        {
            // IPAddress in the body is overwritten with the client IP recorded in the web session,
            // so any value the caller sent is replaced before the handler call.
            string ipAddress = WebSessionInfo.ClientIP;
            request.IPAddress = ipAddress;
            Logger.Write(Severity.verbose, "Processing input request for PUT /License/MetallicEula", "SetMetallicEulaInfo");

            var cvwebhandlerObj = new CVWebHandlerCommServe();

            var response = cvwebhandlerObj.UpdateMetallicEulaInfo(request);

            return Ok(response);
        }

        [HttpGet("GeoLocations")]
        public IActionResult GetGeoLocations()
        {
            int loggedInUserId;
            Guid loggedInUserGuid;
            string loggedInUserName;
            WebSessionInfo.GetLoggedInUserInfo(out loggedInUserGuid, out loggedInUserId, out loggedInUserName);

            // Latitude and longitude bounds and the strIndex/strRows window are read as integers
            // that each fall back to 0, then passed with the session user id.
            int strMinLat = GetConvertParameter<int>("strMinLat", 0, "GetGeoLocations");
            int strMaxLat = GetConvertParameter<int>("strMaxLat", 0, "GetGeoLocations");
            int strMinLon = GetConvertParameter<int>("strMinLon", 0, "GetGeoLocations");
            int strMaxLon = GetConvertParameter<int>("strMaxLon", 0, "GetGeoLocations");
            int strIndex = GetConvertParameter<int>("strIndex", 0, "GetGeoLocations");
            int strRows = GetConvertParameter<int>("strRows", 0, "GetGeoLocations");

            var cvwebhandlerObj = new CVWebHandlerCommServe();
            var geoLocations = cvwebhandlerObj.GetGeoLocations(loggedInUserId, strMinLat, strMaxLat, strMinLon, strMaxLon, strIndex, strRows);
            return Ok(geoLocations);
        }

        [HttpGet("Alarms/Templates")]
        public IActionResult GetDefaultAlarm()
        {
            // Four integer filters, each falling back to 0, go to GetDefaultAlarm in this order.
            int commcellID = GetConvertParameter<int>("commcellID", 0, "GetDefaultAlarm");
            int ccGroupId = GetConvertParameter<int>("ccGroupId", 0, "GetDefaultAlarm");
            int companyId = GetConvertParameter<int>("companyId", 0, "GetDefaultAlarm");
            int isPublic = GetConvertParameter<int>("isPublic", 0, "GetDefaultAlarm");

            var cvwebhandlerObj = new CVWebHandlerCommServe();
            var alarmTemplates = cvwebhandlerObj.GetDefaultAlarm(commcellID, ccGroupId, companyId, isPublic);
            return Ok(alarmTemplates);
        }

        /// <summary>
        /// activityType binds as an int from the route, whereas the Disable route passes its
        /// segment on as a string.
        /// </summary>
        [HttpPost("/CommCell/ActivityControl/{activityType}/Action/Enable")]
        public IActionResult EnableCommCellActivityControlProperties(int activityType)
        {
            CVWebHandlerCommServe cvwebhandler = new CVWebHandlerCommServe();
            var ActivityControlResponse = cvwebhandler.EnableCommCellActivityControl(activityType);
            return Ok(ActivityControlResponse);
        }

        /// <summary>
        /// Absolute route. The posted IdName goes to the IdName form of GetGlobalParam, separate
        /// from the route-based GlobalParam/{paramName} action.
        /// </summary>
        [HttpPost("/getGlobalParam")]
        public IActionResult getGlobalParam([FromBody] AppMsg.IdName req)
        {
            CVWebHandlerCommServe cvwebhandler = new CVWebHandlerCommServe();
            var processingInfoObj =cvwebhandler.GetGlobalParam(req);
            return Ok(processingInfoObj);
        }

        [HttpPost("setGlobalParam")]
        public IActionResult SetGlobalParam([FromBody] AppMsg.ArgNameValue req)
        {
            // A null body gives a 400 before the handler runs; otherwise the ArgNameValue body is
            // passed on unchanged.
            if (null == req)
            {
                Logger.Write(Severity.error, "Request is empty.", "SetGlobalParam");

                throw new HandlerException(HttpStatusCode.BadRequest, "Request is empty.");
            }
            CVWebHandlerCommServe cvwebhandler = new CVWebHandlerCommServe();
            var processingInfoObj = cvwebhandler.SetGlobalParam(req);
            return Ok(processingInfoObj);
        }

        [HttpPost("setGlobalReportTags")]
        public IActionResult SetGlobalReportTags([FromBody]AppMsg.IdName req)
        {
            // Same null check and 400 as setGlobalParam, then the IdName body goes to
            // SetGlobalReportTags.
            if (null == req)
            {
                Logger.Write(Severity.error, "Request is empty.", "SetGlobalReportTags");

                throw new HandlerException(HttpStatusCode.BadRequest, "Request is empty.");
            }
            CVWebHandlerCommServe cvwebhandler = new CVWebHandlerCommServe();
            var processingInfoObj = cvwebhandler.SetGlobalReportTags(req);
            return Ok(processingInfoObj);
        }

        [HttpPost("CommServ/SendLogFile")]
        public IActionResult SendLogFiles([FromBody] TMMsgMsg.CreateTaskReq req)
        {
            // The CreateTaskReq body goes to PerformSendLogFiles without checks here.
            CVWebHandlerCommServe cvwebhandler = new CVWebHandlerCommServe();
            var processingInfoObj = cvwebhandler.PerformSendLogFiles(req);
            return Ok(processingInfoObj);
        }

        [HttpPost("EmailServer")]
        public IActionResult SetEmailServerDetails([FromBody] SetSMTPInfo setSMTPInfo)
        {
            // Sets processinginstructioninfo to a UserEntity that carries only the session user
            // id, replacing any value sent, then writes through the database context rather than a
            // handler.
            setSMTPInfo.processinginstructioninfo = new ProcessingInstructionInfo()
            {
                user = new UserEntity() { userId = LoggedInUserId }
            };
            var response = commServContext.AppSetEmailConfigDetails(setSMTPInfo);
            return Ok(response);
        }

        [HttpGet("/Commcell/InternetOptions/Proxy")]
        public IActionResult GetProxySettings()
        {
            // Absolute route; GET and POST share it, reading and writing the proxy settings
            // through two handler methods.
            var cvwebhandlerObj = new CVWebHandlerCommServe();
            var response = cvwebhandlerObj.GetProxySettings();
            return Ok(response);
        }

        [HttpPost("/Commcell/InternetOptions/Proxy")]
        public IActionResult SetProxySettings([FromBody] EVGuiMsg.SetProxyClientReq reqMsg)
        {
            // The SetProxyClientReq body is forwarded unchanged.
            var cvwebhandlerObj = new CVWebHandlerCommServe();
            var response = cvwebhandlerObj.SetProxySettings(reqMsg);
            return Ok(response);
        }

        [HttpGet("/isArchiveFileValid")]
        public IActionResult IsArchiveFileValid([FromQuery]int id)
        {
            // id binds from the query. The result is returned as plain text from ToString rather
            // than through the formatters, so a bool result would read 'True' or 'False'.
            bool considerTapeOnlyDataAsValid = GetConvertParameter<bool>("ConsiderTapeOnlyDataAsValid", false, "IsArchiveFileValid");
            var cvwebhandlerObj = new CVWebHandlerCommServe();
            var response = cvwebhandlerObj.IsArchiveFileValid(id, considerTapeOnlyDataAsValid);
            return Content(response.ToString());
        }

        [HttpGet("SharePoint/Pseudo/MemberServers")]
        public IActionResult GetSPMemberServers()
        {
            // Takes no input and returns the handler's member server list.
            var cvwebhandlerObj = new CVWebHandlerCommServe();
            var response = cvwebhandlerObj.GetSPMemberServers();
            return Ok(response);
        }

        [HttpGet("/CommCell/ActivityControl")]
        public IActionResult GetCommCellActivityControlProperties()
        {
            // Absolute route that returns the activity control properties; the Enable and Disable
            // actions change them.
            var cvwebhandlerObj = new CVWebHandlerCommServe();
            var response = cvwebhandlerObj.GetCommCellActivityControlProperties();
            return Ok(response);
        }

        [HttpPost("/CommCell/ActivityControl/{activityType}/Action/Disable")]
        public IActionResult DisableCommCellActivityControlProperties(string activityType)
        {
            // Passes the route segment as a string to the disable call.
            CVWebHandlerCommServe cvwebhandler = new CVWebHandlerCommServe();
            var ActivityControlResponse = cvwebhandler.DisableCommCellActivityControlProperties(activityType);
            return Ok(ActivityControlResponse);
        }

        [HttpPost("GetUserRegistrationFlag")]
        public IActionResult GetUserRegistrationFlag()
        {
            // Takes no input and returns getUserRegistrationFlag's result.
            CVWebHandlerCommServe cvwebhandler = new CVWebHandlerCommServe();
            var response = cvwebhandler.getUserRegistrationFlag();
            return Ok(response);
        }

        [HttpGet("/User/{userId}/vsaSetupStep")]
        public IActionResult GetVsaUserSetupStatus(string userId)
        {
            // userId stays a string from the route and is passed on without conversion.
            CVWebHandlerCommServe cvwebhandler = new CVWebHandlerCommServe();
            var response = cvwebhandler.GetVsaUserSetupStatus(userId);
            return Ok(response);
        }

        [HttpPost("/User/{userId}/vsaSetupStep")]
        public IActionResult SetVsaUserSetupStatus(string userId, [FromBody][AllowNull] System.Collections.Specialized.NameValueCollection data)
        {
            // The body binds to a NameValueCollection and must carry a non-empty Step entry.
            // NameValueCollection.Get returns null for a missing key, which leaves userStep empty
            // and raises the ParameterException, and a null body does the same.
            string userStep = string.Empty;
            if (data != null && data.Get("Step") != null)
            {
                userStep = data.Get("Step");
            }
            if (userStep == string.Empty)
            {
                throw new ParameterException("Invalid Step", "SetVsaUserSetupStatus");
            }

            CVWebHandlerCommServe cvwebhandler = new CVWebHandlerCommServe();
            var response = cvwebhandler.SetVsaUserSetupStatus(userId, userStep);
            return Ok(response);
        }

        [HttpGet("/Events")]
        public IActionResult browseEvents()
        {
            // Fallbacks are: clientId -1, fromTime 0, toTime the current UTC time as seconds since
            // the Unix epoch, the four severity switches on, GUI audit and anomalous events off,
            // and jobId 0. A bare request therefore asks for every severity from time 0 up to now.
            int strMinLat = GetConvertParameter<int>("strMinLat", 0, "browseEvents");
            int clientId = GetConvertParameter<int>("clientId", -1, "browseEvents");
            long fromTime = GetConvertParameter<int>("fromTime", 0, "browseEvents");
            // TotalSeconds is a double, and the cast to long drops its fraction.
            long toTime = GetConvertParameter<long>("toTime", (long)(DateTime.UtcNow - DateTime.UnixEpoch).TotalSeconds, "browseEvents");
            bool showInfo = GetConvertParameter<bool>("showInfo", true, "browseEvents");
            bool showMinor = GetConvertParameter<bool>("showMinor", true, "browseEvents");
            bool showMajor = GetConvertParameter<bool>("showMajor", true, "browseEvents");
            bool showCritical = GetConvertParameter<bool>("showCritical", true, "browseEvents");
            bool showGuiAudit = GetConvertParameter<bool>("showGuiAudit", false, "browseEvents");
            int jobId = GetConvertParameter<int>("jobId", 0, "browseEvents");
            bool showAnomalous = GetConvertParameter<bool>("showAnomalous", false, "browseEvents");
            var cvwebhandlerObj = new CVWebHandlerCommServe();
            var events = cvwebhandlerObj.browseEvents(clientId, fromTime, toTime, showInfo, showMinor, showMajor, showCritical, showGuiAudit
                , jobId, showAnomalous);
            return Ok(events);
        }

        [HttpGet("/Events/{eventId}")]
        public IActionResult eventDetails(int eventId)
        {
            // eventId is read again through the parameter helper, replacing the value bound from
            // the route before the handler call.
            eventId = GetConvertParameter<int>("eventId", "eventDetails");
            var cvwebhandlerObj = new CVWebHandlerCommServe();
            var response = cvwebhandlerObj.getEventDetails(eventId);
            return Ok(response);
        }

        [HttpGet("/MQ/ConnectString")]
        public IActionResult GetMQConnectionString()
        {
            // clientId falls back to 0 and is the only input to GetMQConnectstring.
            int clientId = GetConvertParameter<int>("clientId", 0, "GetMQConnectionString");
            var cvwebhandlerObj = new CVWebHandlerCommServe();
            var response = cvwebhandlerObj.GetMQConnectstring(clientId);
            return Ok(response);
        }

        [HttpGet("/Mobile/CommServ/Configurations")]
        public IActionResult MobileConfigurations([AllowNull] String body = "")
        {
            // Asks for exactly two global parameters, passwordComplexityLevel and
            // MobileCacheDeleteStrategy, through the same GetGlobalParams handler as
            // CommServ/GlobalParams. The optional body string plays no part.
            List<string> availableParmsList = new List<string>();
            availableParmsList.Add("passwordComplexityLevel");
            availableParmsList.Add("MobileCacheDeleteStrategy");
            var reqObj = new ApiMsg.GetGlobalParamsRequest()
            {
                globalParamsRequestList = availableParmsList
            };

            var cvwebhandlerObj = new CVWebHandlerCommServe();
            return Ok(cvwebhandlerObj.GetGlobalParams(reqObj, LoggedInUserId, CurrentLocaleId));
        }

        [HttpPost("CommServ/ShortUrl")]
        public IActionResult GetShortUrl([FromBody] String url)
        {
            // flag is read as a UrlConvertionFlag with fallback 0, which is the enum value 0. The
            // URL itself comes from the body.
            var flag = GetConvertParameter<AppMsg.UrlConvertionFlag>("flag", 0, "GetShortUrl");
            Logger.Write(Severity.verbose, "Processing input request for POST ShortUrl",
                "GetShortUrl");
            CVWebHandlerCommServe objCVHandler = new CVWebHandlerCommServe();
            var processingInfoObj = objCVHandler.getShortUrl(url, flag);
            return Ok(processingInfoObj);
        }

        [HttpGet("AdvanceKeyInfo")]
        public IActionResult GetAdvanceKeyInfo()
        {
            // Goes through the base ProcessMessage rather than a handler class, sending
            // relativePath (fallback empty) and adminConsole (fallback false).
            bool adminConsole = GetConvertParameter<bool>("adminConsole", false, "GetAdvanceKeyInfo");
            string relativePath = GetConvertParameter<string>("relativePath", "", "GetAdvanceKeyInfo");
            AppMsg.GetAdvanceKeyInfoReq request = new AppMsg.GetAdvanceKeyInfoReq();
            request.relativePath = relativePath;
            request.adminConsole = adminConsole;

            var procObj= ProcessMessage(request, LoggedInUserId, CurrentLocaleId, "GetAdvanceKeyInfo");

            return Ok(procObj);

        }
        [HttpPost("AdditionalSettings")]
        public IActionResult SetAdditionalSettings([FromBody] AppMsg.SetAdditionalSettingsRequest request)
        {
            // ProcessMessage is told the expected response type, and the 'as' cast gives null if
            // anything else comes back, in which case Ok(null) is sent. Exceptions are logged and
            // rethrown as a HandlerException carrying their message.
            AppMsg.SetAdditionalSettingsResponse setAdditionalSettingsResponse = null;
            try
            {
                setAdditionalSettingsResponse = ProcessMessage(request, typeof(AppMsg.SetAdditionalSettingsResponse), LoggedInUserId, CurrentLocaleId, "SetAdditionalSettings") as AppMsg.SetAdditionalSettingsResponse;

            }
            catch (Exception ex)
            {
                Logger.Write(Severity.error, ex, "SetAdditionalSettings");
                throw new HandlerException(HandlerError.HandlerError, 1, ex.Message, null, "SetAdditionalSettings");
            }

            return Ok(setAdditionalSettingsResponse);
        }

        [HttpGet("folders")]
        public IActionResult GetFolders()
        {
            // type is converted to EntityType and passed as its integer value, with no fallback.
            int type = (int)GetConvertParameter<EntityType>("type", "GetFolders");
            var cvwebhandlerObj = new CVWebHandlerCommServe();
            var response = cvwebhandlerObj.GetFolders(type);
            return Ok(response);
        }

        [HttpGet("/folders/{folderId}/associations")]
        public IActionResult GetFolderAssociations(int folderId)
        {
            // folderId binds from the absolute route and goes straight to GetFolderAssociations.
            var cvwebhandlerObj = new CVWebHandlerCommServe();
            var response = cvwebhandlerObj.GetFolderAssociations(folderId);
            return Ok(response);
        }
    }
}
