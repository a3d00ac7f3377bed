/*
 * Carries an HTTP status and a response body from handlers to the middleware in Program, which
 * writes Response as JSON under StatusCode. Most constructors build the body as errorCode plus
 * errorMessage; ParameterException fixes the status at 400.
 */
using System;
using System.Net;

namespace CVWebControllerCommserveStandard
{
    public enum HandlerError { HandlerError }

    /// <summary>An error that reaches the client as [StatusCode] with [Response] as its body.</summary>
    public class HandlerException : Exception
    {
        public int StatusCode { get; }
        public object Response { get; }

        /// <summary>
        /// message is used as a format string only when args are given, and the status doubles as
        /// errorCode. For example, 404 with "x [{0}]" and 7 gives errorMessage "x [7]".
        /// </summary>
        public HandlerException(int statusCode, string message, params object[] args)
            : this(statusCode, statusCode, args.Length == 0 ? message : string.Format(message, args))
        {
        }

        public HandlerException(HandlerError error, int errorCode, string message, object details, string caller)
            : this((int)HttpStatusCode.InternalServerError, errorCode, message)
        {
        }

        /// <summary>
        /// The only constructor that takes the body as given instead of building errorCode and
        /// errorMessage.
        /// </summary>
        public HandlerException(HttpStatusCode statusCode, object response, string message, string caller) : base(message)
        {
            StatusCode = (int)statusCode;
            Response = response;
        }

        public HandlerException(HttpStatusCode statusCode, string message) : this((int)statusCode, (int)statusCode, message)
        {
        }

        private HandlerException(int statusCode, int errorCode, string message) : base(message)
        {
            StatusCode = statusCode;
            Response = new { errorCode, errorMessage = message };
        }
    }

    public class ParameterException : HandlerException
    {
        public ParameterException(string message, string caller) : base(HttpStatusCode.BadRequest, message)
        {
        }
    }
}
