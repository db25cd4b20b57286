/*
 * Code-behind for the viewer screen: when a ViewVM arrives as DataContext it subscribes to the
 * VM's events, prompts for passwords with a PasswordDialog and re-raises completion as its own
 * ViewCompleted event.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using Pririren.Client;
using Pririren.Catapult.ViewModels;
using Pririren.Catapult.Encryption;

namespace Pririren.Catapult.Views
{
	/// <summary>
	/// Interaction logic for ViewView.xaml
	/// </summary>
	public partial class ViewView : UserControl
	{
		public event EventHandler<EventArgs> ViewCompleted;

		public ViewView()
		{
			InitializeComponent();
			DataContextChanged += (sender, args) =>
			{
				if (LayoutRoot?.VM<ViewVM>() != null)
				{
					LayoutRoot.VM<ViewVM>().PasswordRequired += handlePasswordRequired;
					LayoutRoot.VM<ViewVM>().InvalidPassword += onInvalidPassword;
					LayoutRoot.VM<ViewVM>().ViewCompleted += handleViewCompleted;
				}

			};
		}

		private void handlePasswordRequired(object sender, PasswordEventArgs args)
		{
			try
			{
				var dialog = new PasswordDialog()
				{
					Owner = Application.Current.MainWindow,
					WindowState = WindowState.Normal,
					Topmost = true,
					InvalidPassword = _lastPasswordInvalid
				};

				// Only an explicit true confirms; any other close cancels the ViewVM's
				// cancellation source, and the flag reset in finally limits the invalid-password
				// hint to the next prompt.
				if (dialog.ShowDialog() == true)
					args.Password = dialog.Password;
				else
					LayoutRoot.VM<ViewVM>().ApplyingVM.CancellationSource.Cancel();
			}
			finally
			{
				_lastPasswordInvalid = false;
			}
		}

		private void onInvalidPassword(object sender, EventArgs e)
			=> _lastPasswordInvalid = true;

		/// <summary>
		/// Forwards the event with the VM's sender intact, so listeners see the ViewVM as the
		/// source.
		/// </summary>
		private void handleViewCompleted(object sender, EventArgs args) => ViewCompleted?.Invoke(sender, args);

		#region - Fields -

		private bool _lastPasswordInvalid = false;

		#endregion
	}
}
