/*
 * Gives the web server's controllers the MVC pieces they use without deriving from Controller: the
 * request context, result helpers and typed parameter reading. Parameters are read from route
 * values first, then the query string, and are converted by Convert. A missing required value, or
 * text that fails to convert, throws ParameterException, which the middleware in Program turns
 * into a 400 response.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.ComponentModel;
using System.Globalization;

namespace CVWebControllerCommserveStandard
{
    /// <summary>
    /// Base of the web server's controllers. A plain class, so that System.IO.File stays visible
    /// to them; MVC hands it the request through ControllerContext.
    /// </summary>
    public class CVControllerBase
    {
        /// <summary>
        /// MVC sets this through the attribute when it creates the controller; HttpContext and
        /// GetParameter both read through it.
        /// </summary>
        [ControllerContext]
        public ControllerContext ControllerContext { get; set; }

        public HttpContext HttpContext => ControllerContext.HttpContext;

        public CVControllerBase(IServiceProvider provider)
        {
            // Each construction overwrites this static, which WebSessionInfo.ClientIP reads.
            WebSessionInfo.HttpContextAccessor = provider.GetRequiredService<IHttpContextAccessor>();
        }

        protected IActionResult Ok() => new OkResult();

        protected IActionResult Ok(object value) => new OkObjectResult(value);

        protected IActionResult StatusCode(int statusCode, object value) => new ObjectResult(value) { StatusCode = statusCode };

        protected IActionResult Content(string content) => new ContentResult { Content = content };

        /// <summary>A required parameter: the route value or query string entry [name].</summary>
        protected T GetConvertParameter<T>(string name, string caller)
        {
            string value = GetParameter(name);
            if (value == null)
            {
                throw new ParameterException(string.Format("Parameter [{0}] is missing", name), caller);
            }
            return Convert<T>(name, value, caller);
        }

        /// <summary>
        /// defaultValue is used only when the parameter is absent; a value that is present but
        /// invalid still throws ParameterException.
        /// </summary>
        protected T GetConvertParameter<T>(string name, T defaultValue, string caller = null)
        {
            string value = GetParameter(name);
            return value == null ? defaultValue : Convert<T>(name, value, caller);
        }

        protected T GetConvertHeaderValue<T>(string name, T defaultValue, string caller)
        {
            // An absent header converts to null and selects defaultValue; a header sent several
            // times converts to its values joined by commas.
            string value = HttpContext.Request.Headers[name];
            return value == null ? defaultValue : Convert<T>(name, value, caller);
        }

        protected object ProcessMessage(object message, int userId, int localeId, string caller)
        {
            return CommServRef.Send(message);
        }

        protected object ProcessMessage(object message, Type responseType, int userId, int localeId, string caller)
        {
            return CommServRef.Send(message, responseType);
        }

        private string GetParameter(string name)
        {
            // A route value wins over a query entry of the same name; a route entry holding null
            // falls through to the query, and an absent query key gives null.
            return ControllerContext.RouteData.Values.TryGetValue(name, out object routeValue) && routeValue != null
                ? routeValue.ToString()
                : (string)HttpContext.Request.Query[name];
        }

        private static T Convert<T>(string name, string value, string caller)
        {
            try
            {
                // Enums parse by member name or number, ignoring case. Other types use their
                // TypeDescriptor converter with the invariant culture, so "1.5" reads the same
                // whatever the server's culture.
                return typeof(T).IsEnum ? (T)Enum.Parse(typeof(T), value, true)
                    : (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromString(null, CultureInfo.InvariantCulture, value);
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException || e is NotSupportedException)
            {
                throw new ParameterException(string.Format("Parameter [{0}] has an invalid value [{1}]", name, value), caller);
            }
        }
    }
}
