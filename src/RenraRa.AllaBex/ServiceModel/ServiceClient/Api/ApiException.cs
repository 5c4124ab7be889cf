/*
 * Exception raised when a called service reports a failure. It carries the HTTP status and any
 * structured errors, and it survives binary serialization.
 */
using RenraRa.AllaBex.ServiceModel.ServiceClient;
using System.Net;
using System.Runtime.Serialization;

namespace RenraRa.AllaBex.ServiceModel.ServiceClient.Api
{
    [Serializable]
    public class ApiException : Exception
    {
        public HttpStatusCode StatusCode { get; }

        /// <summary>
        /// Never null: constructors and deserialization substitute an empty sequence.
        /// </summary>
        public IEnumerable<ApiError> Errors { get; }

        public ApiException(string message, HttpStatusCode statusCode) :
            base(FormatMessage(message, statusCode))
        {
            this.StatusCode = statusCode;
            this.Errors = Enumerable.Empty<ApiError>();
        }

        public ApiException(string message, HttpStatusCode statusCode, IEnumerable<ApiError> errors, Exception? innerException) :
            base(FormatMessage(message, statusCode), innerException)
        {
            this.StatusCode = statusCode;
            this.Errors = errors ?? Enumerable.Empty<ApiError>();
        }


        /// <summary>
        /// An empty or null message is replaced by the status; for example 404 gives "Service
        /// returned an error. Status: 404 - NotFound".
        /// </summary>
        private static string FormatMessage(string message, HttpStatusCode statusCode)
        {
            if (string.IsNullOrEmpty(message))
            {
                return $"Service returned an error. Status: {(int)statusCode} - {statusCode}";
            }
            return message;
        }

        #region Serialization
        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        protected ApiException(SerializationInfo info, StreamingContext context) :
            base(info, context)
        {
            this.StatusCode = (HttpStatusCode)info.GetInt32(nameof(StatusCode));
            this.Errors = (info.GetValue(nameof(Errors), typeof(IEnumerable<ApiError>)) as IEnumerable<ApiError>) ?? Enumerable.Empty<ApiError>();
        }

        /// <summary>
        /// Writes the same two names that the serialization constructor reads back.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);


            info.AddValue(nameof(StatusCode), this.StatusCode);
            info.AddValue(nameof(Errors), this.Errors);
        }
        #endregion
    }
}
