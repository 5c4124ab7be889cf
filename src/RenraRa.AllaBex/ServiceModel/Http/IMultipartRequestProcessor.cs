using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.ModelBinding;

namespace RenraRa.AllaBex.ServiceModel.Http
{
    public interface IMultipartRequestProcessor
    {
        Task<FormValueProvider> ProcessRequestAsync(
            HttpRequest request,
            Func<Stream, string, string, Task> processFile);
    }
}
