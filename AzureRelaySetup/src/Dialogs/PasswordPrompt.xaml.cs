/*
 * Simple password entry dialog: OK returns the typed text and Cancel returns an empty string, so a
 * caller cannot tell a cancel from an empty entry.
 */
using System.Windows;

namespace AzureRelaySetup.Dialogs
{
    /// <summary>
    /// Interaction logic for PasswordPrompt.xaml
    /// </summary>
    public partial class PasswordPrompt : Window
    {
        public PasswordPrompt()
        {
            InitializeComponent();
        }
        public string Password { get; set; }

        void Button_Click(object sender, RoutedEventArgs e)
        {
            Password = tbPassword.Password;
            Close();
        }

        void Button_Cancel(object sender, RoutedEventArgs e)
        {
            Password = string.Empty;
            Close();
        }
    }
}
