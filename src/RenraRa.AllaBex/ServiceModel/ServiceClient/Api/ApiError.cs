/*
 * Immutable pair of an error code and a message, both set only by the constructor.
 */
namespace RenraRa.AllaBex.ServiceModel.ServiceClient.Api
{
    public class ApiError
	{
        public ApiError(string code, string message)
        {
            Code = code;
            Message = message;
        }

        public string Code { get; }
        public string Message { get; }
    }
}
