/*
 * Adds two boolean skip flags, an application string and a list of agreement Guids to the
 * inherited profile.
 */
using System;
using System.Collections.Generic;

namespace RenraRa.AllaBex.Common.Model
{
    public class CustomerPortalUser : B2CUserDetail
    {
        public bool IgnoreEmail { get; set; }
        public bool IgnoreServiceBusMessage { get; set; }
        public string Application { get; set; }
        public List<Guid> AgreementIds { get; set; }
    }
}
