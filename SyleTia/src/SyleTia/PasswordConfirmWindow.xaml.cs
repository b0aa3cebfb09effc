/*
 * Confirms a password change. The caller sets FirstNewPassword, and this window asks for the
 * current password and the new one again. BridgeWrapper is asked to change the password only when
 * the two new entries match, and Result tells the caller whether the change went through.
 */
using LugClient;
using System;
using System.Windows;

namespace SyleTia
{
    /// <summary>
    /// Interaction logic for PasswordConfirmWindow.xaml
    /// </summary>
    public partial class PasswordConfirmWindow : Window
    {
        /// <summary>
        /// The caller sets this before showing the window. It is compared with the retyped new
        /// password.
        /// </summary>
        public string FirstNewPassword;
        /// <summary>
        /// Stays false unless the server accepts the change, including when the window is closed
        /// from the title bar.
        /// </summary>
        public bool Result;

        public PasswordConfirmWindow()
        {
            InitializeComponent();
        }

        private void Window_Initialized(object sender, EventArgs e)
        {
            CurrentPassword.Focus();
        }

        private void ChangePassword_Click(object sender, RoutedEventArgs e)
        {
            string current = CurrentPassword.Password;
            string secondNewPassword = NewPassword.Password;

            // Empty fields keep the window open so the user can fill them in. A mismatch or a
            // server failure closes the window with Result false.
            if (string.IsNullOrEmpty(current) || string.IsNullOrEmpty(secondNewPassword))
            {
                Common.ShowError(Common.GetString("The current password and the new password should be provided!"));
                return;
            }

            if (secondNewPassword.Equals(FirstNewPassword) == false)
            {
                Common.ShowError(Common.GetString("The new passwords are mismatched!"));
                Result = false;
                this.Close();
                return;
            }

            if (BridgeWrapper.ChangePassword(current, secondNewPassword) == false)
            {
                Common.ShowError(Common.GetString("Failed to change the password"));
                Result = false;
                this.Close();
                return;
            }

            Common.ShowInfo(Common.GetString("The password has been changed"));
            Result = true;
            this.Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Result = false;
            this.Close();
        }
    }
}
