using System.Collections.Generic;

namespace RenraRa.AllaBex.ServiceModel.ServiceClient
{
    /// <summary>
    /// Settings of a single request made through an <see cref="IServiceClient"/>.
    /// </summary>
    public class RequestOptions
    {
        internal List<IRequestInterceptor> Interceptors { get; } = new List<IRequestInterceptor>();

        public static RequestOptions WithInterceptor(RequestInterceptor interceptor)
        {
            var options = new RequestOptions();
            options.Interceptors.Add(new DelegatingRequestInterceptor(interceptor));
            return options;
        }
    }
}
