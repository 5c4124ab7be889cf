using RenraRa.AllaBex.RWDeviceService.DomainModels.Infrastructure;

namespace RenraRa.AllaBex.RWDeviceService.DomainModels.Transponder;

public enum Transponder
{
    [Uuid("F3822AFE-6DD5-E911-BCD0-0003FFEA7EF3")]
    T5,
    [Uuid("EA822AFE-6DD5-E911-BCD0-0003FFEA7EF3")]
    T48,
    [Uuid("EC822AFE-6DD5-E911-BCD0-0003FFEA7EF3")]
    T50,
    [Uuid("EB147E7F-A0C7-EC11-997E-00155D9FA7B8")]
    GTIPro,
    [Uuid("150D7396-A0C7-EC11-997E-00155D9FA7B8")]
    [RequiresPayment]
    UTXS,
    [Uuid("AD6BDF4C-BB20-EE11-87DD-281878803218")]
    T5S,
    [Uuid("248AF49F-0A1B-EE11-87DD-281878803218")]
    GTIUltra,
    [Uuid("FBAD6DD8-BA20-EE11-87DD-281878803218")]
    [RequiresPayment]
    UTXN
}
