/*
 * Window bound to an ApplyingVM whose Cancel command cancels that model's token source and closes
 * the window.
 */
using System.Windows;
using System.Windows.Input;
using Pririren.Client;

namespace Pririren.Catapult.Actions.Applying
{
    /// <summary>
    /// Interaction logic for ProgressDialog.xaml
    /// </summary>
    public partial class ProgressDialog : Window
    {
        public ProgressDialog(ApplyingVM vm)
        {
            DataContext = vm;
            InitializeComponent();
        }

        #region commands
        public static readonly RoutedCommand Cancel = new RoutedCommand();
        private void Cancel_Executed(object sender, ExecutedRoutedEventArgs args)
        {
            // Cancels the source reached through LayoutRoot, then closes without setting a
            // DialogResult; work holding its token stops at its next cancellation check.
            LayoutRoot.VM<ApplyingVM>().CancellationSource.Cancel();
            Close();
        }
        #endregion commands
    }
}
