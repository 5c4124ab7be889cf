namespace RenraRa.AllaBex.Common.Model
{
    /// <summary>
    /// Every field is free text; Http holds a status class such as "20x", not a number.
    /// </summary>
    public class APIDetails
    {
        public string Client { get; set; }//CP or Mobile APP
        public string Method { get; set; }//GET or POST or UPDATE or DELETE
        public string Http { get; set; }//50x, 40x, 20x
        public string ControllerName { get; set; }
        public string ParamDetails { get; set; }
        public string Roles { get; set; }
        public bool ParamMismatch { get; set; }
    }
}
