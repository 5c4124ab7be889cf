/*
 * Asks the user for the Wi-Fi password of the given SSID and, once the dialog closes, exposes the
 * typed text through Password.
 */
using System.Windows;

namespace RenraRa.AllaBex.GulliverEndUserTools.DeviceSetupUtility.Dialogs
{
    /// <summary>
    /// Interaction logic for WindowEnterWiFiPassword.xaml
    /// </summary>
    public partial class WindowEnterWiFiPassword : Window
    {
        public string Password => PasswordBoxPassword.Password;

        public WindowEnterWiFiPassword(string ssid)
        {
            InitializeComponent();
            TextBlockPrompt.Text = "Please enter the password for " + ssid;
        }

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the window, and ShowDialog then returns true.
            DialogResult = true;
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            // Clearing first makes Password read empty after a cancel.
            PasswordBoxPassword.Clear();
            DialogResult = false;
        }
    }
}
