using System.Net.Http;
using System.Threading.Tasks;

namespace RenraRa.AllaBex.ServiceModel.ServiceClient
{
    public interface IResponseHandler
    {
        Task HandleAsync(HttpResponseMessage response);
    }
}
