/*
 * Collects WPA-Enterprise credentials for one Wi-Fi network and packs them into the fixed-size
 * byte arrays of a WPAEnterpriseAuth, then stores a SHA-256 digest of the serialized result. The
 * constructor copies the SSID in and selects the first authentication type. That selection drives
 * clearing the fields and enabling only the inputs that type uses. OK runs
 * CollectAuthDetailsFromUI and closes the dialog only on success, after which callers read
 * AuthDetails. Cancel swaps in an empty WPAEnterpriseAuth. A failed collection shows a message box
 * and leaves the dialog open for correction.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using RenraRa.AllaBex.Common.Extensions;
using RenraRa.AllaBex.RwxDevice.Model;
using RenraRa.AllaBex.RwxDevice.Model.Wifi;

namespace RenraRa.AllaBex.GulliverPlatformCommon.Dialogs.Windows
{
    public partial class WindowEnterpriseWiFi
    {

        /// <summary>
        /// Holds the SSID from the constructor. It is replaced by a new instance on every OK
        /// attempt and on Cancel.
        /// </summary>
        private WPAEnterpriseAuth authDetails;
        private readonly WiFiNetwork Network;

        /// <summary>
        /// After a failed OK this can hold partially filled data. After Cancel it holds a freshly
        /// constructed instance without the SSID copied in.
        /// </summary>
        public WPAEnterpriseAuth AuthDetails => authDetails;

        public WindowEnterpriseWiFi(WiFiNetwork network)
        {
            Network = network;
            this.InitializeComponent();
            TextBlockPrompt.Text = "Please enter the relevant information for: \"" + Network.Ssid + "\"";
            var ssidBytes = Encoding.UTF8.GetBytes(Network.Ssid);
            authDetails = new WPAEnterpriseAuth();
            // Only SSIDs up to 32 UTF-8 bytes are accepted, and unlike the other text fields no
            // spare byte is kept, so exactly 32 passes. A 33-byte SSID throws from the
            // constructor, so the window is never returned to its creator.
            if (ssidBytes.Length > 32)
            {
                throw new IndexOutOfRangeException("ssid must be less then 32 bytes long");
            }
            Array.Copy(ssidBytes, 0, authDetails.SSID, 0, ssidBytes.Length);
            // Setting the index raises SelectionChanged when the selection actually changes. That
            // handler is what enables and disables the inputs.
            ComboBoxType.SelectedIndex = 0;
        }

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            // DialogResult stays unset on failure, so the window remains open with the user's
            // entries intact.
            if (CollectAuthDetailsFromUI())
            {
                DialogResult = true;
            }
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            // Replacing the instance keeps a caller from seeing fields written by an earlier
            // failed OK attempt.
            authDetails = new WPAEnterpriseAuth();
            DialogResult = false;
        }
        private void ButtonBrowseCAFilePath_Click(object sender, RoutedEventArgs e)
        {
            // PromptForFile returns an empty string when the picker is cancelled, so cancelling
            // clears any path already in the box.
            string certPath = PromptForFile("PEM Certificate Files (*.pem;*.crt)|*.pem;*.crt|All files (*.*)|*.*");
            TextBoxCAFilePath.Text = certPath;
        }

        private void ButtonBrowseClientCertificateFilePath_Click(object sender, RoutedEventArgs e)
        {
            string certPath = PromptForFile("PEM Certificate Files (*.pem;*.crt)|*.pem;*.crt|All files (*.*)|*.*");
            TextBoxClientCertificateFilePath.Text = certPath;
        }

        private void ButtonBrowsePrivateKeyFilePath_Click(object sender, RoutedEventArgs e)
        {
            // No format filter is offered here, and the key file is not PEM-validated later
            // either.
            string certPath = PromptForFile("All Files (*.*)|*.*");
            TextBoxPrivateKeyFilePath.Text = certPath;
        }

        private void ComboBoxType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // CollectAuthDetailsFromUI reads every text box whether it is enabled or not.
                // Clearing here is what keeps values typed for one type from being sent with
                // another.
                ClearDetailFields();
                var initialSelection = ComboBoxType.SelectedItem as ComboBoxItem;
                // The item's displayed label is the type string. A selected item that is not a
                // ComboBoxItem passes null, which leaves every input enabled.
                SetApplicableInputControls(initialSelection?.Content.ToString());
            }
            catch (NullReferenceException)
            {
                //If the UI isnt fully loaded yet, or if anything is null that should not be, ignore.
            }
        }

        private void ClearDetailFields()
        {
            try
            {
                TextBoxIdentity.Text = string.Empty;
                TextBoxUsername.Text = string.Empty;
                TextBoxPassword.Text = string.Empty;
                TextBoxCAFilePath.Text = string.Empty;
                TextBoxClientCertificateFilePath.Text = string.Empty;
                TextBoxPrivateKeyFilePath.Text = string.Empty;
                TextBoxPrivateKeyPassword.Text = string.Empty;
            }
            catch (NullReferenceException)
            {
                //If the UI isnt fully loaded yet, or if anything is null that should not be, ignore.
            }
        }
        private void SetApplicableInputControls(string? authenticationType)
        {
            try
            {
                // Everything is re-enabled first so that switching from PEAP to EAP-TLS does not
                // leave PEAP's disabled controls switched off. Any label other than the two cases
                // below keeps all inputs enabled.
                TextBoxIdentity.IsEnabled = true;
                TextBoxUsername.IsEnabled = true;
                TextBoxPassword.IsEnabled = true;
                TextBoxCAFilePath.IsEnabled = true;
                ButtonBrowseCAFilePath.IsEnabled = true;
                TextBoxClientCertificateFilePath.IsEnabled = true;
                ButtonBrowseClientCertificateFilePath.IsEnabled = true;
                TextBoxPrivateKeyFilePath.IsEnabled = true;
                ButtonBrowsePrivateKeyFilePath.IsEnabled = true;
                TextBoxPrivateKeyPassword.IsEnabled = true;

                if (string.IsNullOrEmpty(authenticationType))
                {
                    return;
                }

                switch (authenticationType)
                {
                    case "PEAP":
                        TextBoxClientCertificateFilePath.IsEnabled = false;
                        ButtonBrowseClientCertificateFilePath.IsEnabled = false;
                        TextBoxPrivateKeyFilePath.IsEnabled = false;
                        ButtonBrowsePrivateKeyFilePath.IsEnabled = false;
                        TextBoxPrivateKeyPassword.IsEnabled = false;
                        break;
                    case "EAP-TLS":
                        TextBoxUsername.IsEnabled = false;
                        TextBoxPassword.IsEnabled = false;
                        break;
                }
            }
            catch (NullReferenceException)
            {
                //If the UI isnt fully loaded yet, or if anything is null that should not be, ignore.
            }
        }

        /// <summary>
        /// Returns true only when every populated field fits its buffer and every file exists. Any
        /// exception from the steps below is reported to the user and turns into false.
        /// </summary>
        private bool CollectAuthDetailsFromUI()
        {
            try
            {
                // each attempt starts from the network's SSID alone
                authDetails = new WPAEnterpriseAuth { SSID = authDetails.SSID };

                // A missing or non-ComboBoxItem selection throws here, and the outer catch reports
                // it.
                string? authenticationType = ((ComboBoxItem)ComboBoxType.SelectedItem).Content.ToString();
                if (authenticationType == null)
                {
                    throw new ArgumentException("Type is not selected");
                }

                var typeBytes = Encoding.UTF8.GetBytes(authenticationType);
                // There is no explicit size check for the type. A label longer than the Type array
                // makes Array.Copy throw, which the catch below reports.
                Array.Copy(typeBytes, 0, authDetails.Type, 0, typeBytes.Length);

                if (!string.IsNullOrEmpty(TextBoxIdentity.Text))
                {
                    var identityBytes = Encoding.UTF8.GetBytes(TextBoxIdentity.Text);
                    // Lengths are counted in UTF-8 bytes, so "é" uses two. If Identity held 64
                    // bytes, at most 63 could be copied and the last byte is never written by the
                    // copy. Username and Password follow the same rule but, unlike the files,
                    // record no length.
                    if (identityBytes.Length > authDetails.Identity.Length - 1)
                    {
                        throw new ArgumentException($"identity exceeds {authDetails.Identity.Length - 1} bytes");
                    }
                    Array.Copy(identityBytes, 0, authDetails.Identity, 0, identityBytes.Length);
                }

                if (!string.IsNullOrEmpty(TextBoxUsername.Text))
                {
                    var usernameBytes = Encoding.UTF8.GetBytes(TextBoxUsername.Text);
                    if (usernameBytes.Length > authDetails.Username.Length - 1)
                    {
                        throw new ArgumentException($"username exceeds {authDetails.Username.Length - 1} bytes");
                    }
                    Array.Copy(usernameBytes, 0, authDetails.Username, 0, usernameBytes.Length);
                }

                if (!string.IsNullOrEmpty(TextBoxPassword.Text))
                {
                    var passwordBytes = Encoding.UTF8.GetBytes(TextBoxPassword.Text);
                    if (passwordBytes.Length > authDetails.Password.Length - 1)
                    {
                        throw new ArgumentException($"password exceeds {authDetails.Password.Length - 1} bytes");
                    }
                    Array.Copy(passwordBytes, 0, authDetails.Password, 0, passwordBytes.Length);
                }

                string caFilePath = TextBoxCAFilePath.Text;
                if (!string.IsNullOrEmpty(caFilePath))
                {
                    // Existence is checked first so a wrong path gives a clear message instead of
                    // an I/O error from ReadAllBytes.
                    if (!File.Exists(caFilePath))
                    {
                        throw new FileNotFoundException($"No CA Cert found at: {caFilePath}");
                    }

                    var caFileBytes = File.ReadAllBytes(caFilePath);
                    // PEM parsing runs before the size check, so an oversized but valid file fails
                    // on size, while a non-PEM file fails here.
                    ValidateCertPem(caFileBytes);

                    // The stored length is the file size plus one. A 1500-byte file records 1501,
                    // which must not exceed the CaCert array length, so the largest accepted file
                    // is that length minus one.
                    authDetails.CaCertLength = (uint)(caFileBytes.Length + 1);
                    if (authDetails.CaCertLength > authDetails.CaCert.Length)
                    {
                        throw new ArgumentException($"CA Cert file is too large. Max size is {(authDetails.CaCert.Length - 1)} Bytes");
                    }
                    Array.Copy(caFileBytes, 0, authDetails.CaCert, 0, caFileBytes.Length);
                }

                string clientCertFilePath = TextBoxClientCertificateFilePath.Text;
                if (!string.IsNullOrEmpty(clientCertFilePath))
                {
                    if (!File.Exists(clientCertFilePath))
                    {
                        throw new FileNotFoundException($"No Client Cert found at: {clientCertFilePath}" );
                    }

                    var clientCertFileBytes = File.ReadAllBytes(clientCertFilePath);
                    ValidateCertPem(clientCertFileBytes);

                    // Same size rule as the CA certificate, applied to the ClientCert array.
                    authDetails.ClientCertLength = (uint)(clientCertFileBytes.Length + 1);
                    if (authDetails.ClientCertLength > authDetails.ClientCert.Length)
                    {
                        throw new ArgumentException($"ClientCert file is too large. Max size is {(authDetails.ClientCert.Length - 1)} Bytes");
                    }
                    Array.Copy(clientCertFileBytes, 0, authDetails.ClientCert, 0, clientCertFileBytes.Length);
                }

                string privateKeyFilePath = TextBoxPrivateKeyFilePath.Text;
                if (!string.IsNullOrEmpty(privateKeyFilePath))
                {
                    if (!File.Exists(privateKeyFilePath))
                    {
                        throw new FileNotFoundException($"No Client Key found at: {privateKeyFilePath}");
                    }

                    // Any file content is accepted as the key. Only its size is limited, using the
                    // same plus-one rule as the certificates.
                    var privateKeyFileBytes = File.ReadAllBytes(privateKeyFilePath);

                    authDetails.PrivateKeyLength = (uint)(privateKeyFileBytes.Length + 1);
                    if (authDetails.PrivateKeyLength > authDetails.PrivateKey.Length)
                    {
                        throw new ArgumentException($"ClientKey file is too large. Max size is {(authDetails.PrivateKey.Length - 1)} Bytes");
                    }
                    Array.Copy(privateKeyFileBytes, 0, authDetails.PrivateKey, 0, privateKeyFileBytes.Length);
                }

                if (!string.IsNullOrEmpty(TextBoxPrivateKeyPassword.Text))
                {
                    var privateKeyPasswordBytes = Encoding.UTF8.GetBytes(TextBoxPrivateKeyPassword.Text);
                    // Unlike the other text fields, the key password records its byte count plus
                    // one and is checked against the full array length.
                    authDetails.PrivateKeyPasswordLength = (uint)(privateKeyPasswordBytes.Length + 1);
                    if (authDetails.PrivateKeyPasswordLength > authDetails.PrivateKeyPassword.Length)
                    {
                        throw new ArgumentException($"password exceeds {(authDetails.PrivateKeyPassword.Length - 1)} bytes");
                    }
                    Array.Copy(privateKeyPasswordBytes, 0, authDetails.PrivateKeyPassword, 0, privateKeyPasswordBytes.Length);
                }

                // Serialization is little-endian. The digest covers the serialized bytes up to 32
                // short of the marshalled size of WPAEnterpriseAuth, and the 32-byte SHA-256
                // result is then stored in sha256.
                var authDetailsBytes = authDetails.ToBytes(StructExtensionMethods.Endianness.Little);
                using var sha256Hasher = SHA256.Create();
                authDetails.sha256 = sha256Hasher.ComputeHash(authDetailsBytes, 0, Marshal.SizeOf(typeof(WPAEnterpriseAuth)) - 32);
            }
            catch (Exception exception)
            {
                // The box is owned by this window. Returning false keeps the dialog open.
                MessageBox.Show(this, "Exception collecing information: " + exception.Message, "Exception Collecting WiFi Information", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Decodes the whole file as UTF-8 and parses it as a PEM certificate, disposing the result
        /// at once because only a successful parse matters. Any parse error becomes a
        /// ValidationException, so the user sees "Input file is not a PEM file" instead of the
        /// underlying message.
        /// </summary>
        private void ValidateCertPem(byte[] pemBytes)
        {
            try
            {
                System.Security.Cryptography.X509Certificates.X509Certificate2.CreateFromPem(Encoding.UTF8.GetString(pemBytes)).Dispose();
            }
            catch(Exception e)
            {
                throw new System.ComponentModel.DataAnnotations.ValidationException("Input file is not a PEM file", e);
            }
        }

        /// <summary>
        /// ShowDialog returns a nullable bool. Only true yields the chosen path, and a cancelled or
        /// closed picker yields an empty string.
        /// </summary>
        private static string PromptForFile(string filter)
        {
            var openFileDialog = new OpenFileDialog
            {
                Filter = filter,
            };

            if (openFileDialog.ShowDialog() == true)
            {
                return openFileDialog.FileName;
            }
            return string.Empty;
        }
    }
}
