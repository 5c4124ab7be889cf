using System;

namespace RenraRa.AllaBex.RWDeviceService.DomainModels.Billing;

public record ScaToken(Guid JobId,  string ActionToken, string ResultToken)
{}
