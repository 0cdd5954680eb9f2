/*
 * Dialog for choosing a password with confirmation; the caller reads Password after ShowDialog
 * returns.
 */
using System;
using System.Windows;

namespace AzureRelaySetup.Dialogs
{
    /// <summary>
    /// Interaction logic for EnterPassword.xaml
    /// </summary>
    public partial class EnterPassword : Window
    {
        public EnterPassword()
        {
            InitializeComponent();
            status.Text = string.Empty;
        }
        public string Password { get; set; }

        /// <summary>
        /// Clears any mismatch message as soon as a password box changes.
        /// </summary>
        private void PasswordChanged(object sender, RoutedEventArgs e)
        {
            status.Text = string.Empty;
        }

        /// <summary>
        /// OK has three outcomes: both boxes empty gives an empty Password, meaning no password;
        /// matching non-empty text gives that text; anything else shows the mismatch message and
        /// keeps the dialog open.
        /// </summary>
        void Button_Click(Object sender, RoutedEventArgs e)
        {
            status.Text = string.Empty;
            if (tbPassword.Password.Length == 0 && tbConfirm.Password.Length == 0)
            {
                Password = string.Empty;
                Close();
                return;
            }

            if (tbPassword.Password.Equals(tbConfirm.Password) && tbPassword.Password.Length > 0)
            {
                Password = tbPassword.Password;
                Close();
                return;
            }
            else
            {
                status.Text = Properties.Resources.PasswordMismatch;
            }
        }

        void Button_Cancel(Object sender, RoutedEventArgs e)
        {
            // Null tells the caller the dialog was cancelled; closing the window without pressing
            // a button also leaves Password null, its default.
            Password = null;
            Close();
        }
    }
}
