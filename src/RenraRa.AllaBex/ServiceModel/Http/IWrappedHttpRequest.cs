using Microsoft.Extensions.Primitives;

namespace RenraRa.AllaBex.ServiceModel.Http
{
    public interface IWrappedHttpRequest
    {
        string Method { get; }

        Uri? RequestUri { get; }

        IDictionary<string, StringValues> Headers { get; }

        Task<string> ReadContentAsync();
    }
}
