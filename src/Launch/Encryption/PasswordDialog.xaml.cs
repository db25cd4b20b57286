/*
 * Modal password prompt. Typing copies the box's text into the Password dependency property, and
 * each change of Password clears InvalidPassword, so an error shown after a failed attempt
 * disappears once the user edits. Submit is enabled only for a non-empty password and closes with
 * DialogResult true; Cancel closes with false. PasswordEventArgs is the mutable carrier an event
 * handler fills with the entered password.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Pririren.Client;
using Pririren.Data;

namespace Pririren.Catapult.Encryption
{
    /// <summary>
    /// Interaction logic for PasswordDialog.xaml
    /// </summary>
    public partial class PasswordDialog : Window
    {
        #region constructor
        public PasswordDialog()
        {
            InitializeComponent();

            // Once loaded, the window brings itself forward and focuses the password box so typing
            // starts without a click.
            Loaded += (s, a) => 
            {
                Activate();
                PasswordTextBox.Focus();
            };
        }
        #endregion constructor

        /// <summary>
        /// Keeps Password in step with the box on every change; Submit_CanExecute reads this
        /// property.
        /// </summary>
        private void PasswordTextBox_PasswordChanged(object sender, RoutedEventArgs args)
            => Password = PasswordTextBox.Password;

        #region properties
        public string Password
        {
            get { return (string)GetValue(PasswordProperty); }
            set { SetValue(PasswordProperty, value); }
        }

        /// <summary>
        /// Meant to be set after a rejected attempt; the Password change callback resets it to
        /// false.
        /// </summary>
        public bool InvalidPassword
        {
            get { return (bool)GetValue(InvalidPasswordProperty); }
            set { SetValue(InvalidPasswordProperty, value); }
        }
        #endregion properties

        #region commands
        public static readonly RoutedCommand Submit = new RoutedCommand();
        private void Submit_CanExecute (object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !string.IsNullOrEmpty(Password);
        }
        private void Submit_Executed(object sender, ExecutedRoutedEventArgs args)
        {
            // ShowDialog returns this value to the caller, which is how submit is told apart from
            // cancel.
            this.DialogResult = true;
            Close();
        }

        public static readonly RoutedCommand Cancel = new RoutedCommand();
        private void Cancel_Executed(object sender, ExecutedRoutedEventArgs args)
        {
            this.DialogResult = false;
            Close();
        }
        #endregion commands

        #region dependency properties
        public static readonly DependencyProperty PasswordProperty = DependencyProperty.Register
        (
            "Password",
            typeof(string),
            typeof(PasswordDialog),
            new FrameworkPropertyMetadata(null,(d, a) => 
            {
                // Any change to Password, including one to null, clears the invalid flag.
                d.SetValue(InvalidPasswordProperty, false);
            })
        );

        public static readonly DependencyProperty InvalidPasswordProperty = DependencyProperty.Register
        (
            "InvalidPassword",
            typeof(bool),
            typeof(PasswordDialog),
            new FrameworkPropertyMetadata(false)
        );
        #endregion dependency properties
    }

    /// <summary>
    /// PasswordRequired handlers write the password here, and Exporter reads it back after the
    /// event returns and uses it for decryption.
    /// </summary>
    public class PasswordEventArgs : EventArgs
    {
        private string _password;

        public string Password
        {
            get { return _password; }
            set { _password = value; }
        }
    }
}
