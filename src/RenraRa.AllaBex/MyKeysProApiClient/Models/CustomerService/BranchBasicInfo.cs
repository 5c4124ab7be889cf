/*
 * Holds one branch's id and name from the branch list request.
 */
using System;

namespace RenraRa.AllaBex.MyKeysProApiClient.Models.CustomerService
{
    public class BranchBasicInfo
    {
        public Guid Id { get; set; }

        public string Name { get; set; }
    }
}
