/*
 * Lists the locales table for the web server's locale requests.
 */
namespace GALLANIX.WebServer.Handlers
{
    public class CVWebHandlerCommon
    {
        public object GetLocaleList(int userId, int localeId) => new { locales = CommServRef.Table("locales") };
    }
}
