/*
 * Error dialog that fills its two text blocks from localized resource strings and closes on OK;
 * UpdateHandler shows it modally after any update failure.
 */
using System.Windows;
using RenraRa.AllaBex.Common.WPF.UpdateHandler.Resources;

namespace RenraRa.AllaBex.Common.WPF.UpdateHandler.Dialogs
{
    /// <summary>
    /// Interaction logic for WindowUpdateError.xaml
    /// </summary>
    public partial class WindowUpdateError : Window
    {
        public WindowUpdateError()
        {
            InitializeComponent();

            TextBlockError.Text = Strings.ThereWasAnErrorUpdating;
            TextBlockTryAgain.Text = Strings.PleaseTryAgainLater;
        }

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
