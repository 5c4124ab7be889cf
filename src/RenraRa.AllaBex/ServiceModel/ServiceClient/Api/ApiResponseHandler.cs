using RenraRa.AllaBex.ServiceModel.ServiceClient;

namespace RenraRa.AllaBex.ServiceModel.ServiceClient.Api
{
    /// <summary>
    /// Handles the responses it can handle: by default those of one of its <see cref="MediaTypes"/>.
    /// </summary>
    public abstract class ApiResponseHandler : IResponseHandler
    {
        public ICollection<string> MediaTypes { get; } = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        public virtual bool CanHandle(HttpResponseMessage response) =>
            MediaTypes.Contains(response.Content.Headers.ContentType?.MediaType ?? string.Empty);

        public Task HandleAsync(HttpResponseMessage response) =>
            CanHandle(response) ? HandleResponseAsync(response) : Task.CompletedTask;

        protected abstract Task HandleResponseAsync(HttpResponseMessage response);
    }
}
