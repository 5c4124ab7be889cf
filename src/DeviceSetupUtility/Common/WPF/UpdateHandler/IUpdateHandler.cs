/*
 * Contract for running the update check and its dialogs on behalf of a caller window.
 */
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;

namespace RenraRa.AllaBex.Common.WPF.UpdateHandler
{
    public interface IUpdateHandler
    {
        Task HandleApplicationUpdate(Window callerWindow, string installerName, Brush? dialogBackgroundBrush = null);
    }
}
