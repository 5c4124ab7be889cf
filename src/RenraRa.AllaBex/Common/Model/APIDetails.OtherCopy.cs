/*
 * Plain data holder for one API's client, method, Http value, controller name, parameter details
 * and roles, with a ParamMismatch flag that starts false.
 */
namespace RenraRa.AllaBex.Common.Model
{
    public class APIDetails
    {
        public string Client { get; set; }
        public string Method { get; set; }
        public string Http { get; set; }
        public string ControllerName { get; set; }
        public string ParamDetails { get; set; }
        public string Roles { get; set; }
        public bool ParamMismatch { get; set; } = false;
    }
}
