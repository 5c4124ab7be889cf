/*
 * Outcome of an update check; it decides which dialogs, if any, appear.
 */
namespace RenraRa.AllaBex.Common.WPF.UpdateHandler.Models
{
    public enum UpdateCheckStatus
    {
        NoUpdate,
        RequiredToUpdate,
        UpdateAvailable,
    }
}
