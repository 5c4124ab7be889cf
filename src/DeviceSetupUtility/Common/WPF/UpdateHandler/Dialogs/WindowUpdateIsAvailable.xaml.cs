/*
 * Modal prompt that shows the offered version and, depending on requiredUpdate, says whether the
 * update must or may be installed. Download sets DialogResult to true and Cancel sets it to false,
 * which the caller reads from ShowDialog.
 */
using System;
using System.Windows;
using RenraRa.AllaBex.Common.WPF.UpdateHandler.Resources;

namespace RenraRa.AllaBex.Common.WPF.UpdateHandler.Dialogs
{
    /// <summary>
    /// Interaction logic for WindowUpdateIsAvailable.xaml
    /// </summary>
    public partial class WindowUpdateIsAvailable : Window
    {
        public WindowUpdateIsAvailable(Version availableVersion, bool requiredUpdate)
        {
            InitializeComponent();

            // Strings.UpdateIsAvailable is a format string whose placeholder receives the version
            // text.
            this.TextBlockNewVersion.Text = string.Format(Strings.UpdateIsAvailable, availableVersion.ToString());
            this.TextBlockUpdateInstruction.Text = requiredUpdate ? Strings.YouMustInstallThisVersion : Strings.WouldYouLikeToInstallThisVersion;
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
        
        private void ButtonDownload_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }
    }
}
