/*
 * Shows a password dialog that closes with a true DialogResult only when the entry equals a fixed
 * string, and warns on empty or wrong input. A checkbox swaps a masked PasswordBox for a plain
 * TextBox and copies the text across on each switch, so whichever box is visible holds the current
 * entry. Return acts as OK and Escape closes.
 */
using System.Windows;
using System.Windows.Input;
using SolvoTra.IO_Link_Control_Tool.Resources;

namespace SolvoTra.IO_Link_Control_Tool.Views
{
    /// <summary>
    /// Interaktionslogik für FirmwarePassword.xaml
    /// </summary>
    public partial class FirmwarePassword : Window
    {
        public FirmwarePassword()
        {
            InitializeComponent();
        }

        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            string passwordEntry = "";

            // IsChecked is a nullable bool, so an unset state counts as unchecked and the
            // PasswordBox is read.
            if (revealModeCHeckBox.IsChecked == true)
            {
                passwordEntry = TextBoxPasswordCheck.Text;
            }
            else
            {
                passwordEntry = PasswordBoxPasswordCheck.Password;
            }

            if (passwordEntry == "FIRMWARE_PASSWORD_PLACEHOLDER")
            {
                // Setting DialogResult closes the dialog and makes ShowDialog return true.
                DialogResult = true;
            }
            else if (passwordEntry == "")
            {
                MessageBox.Show(TextResources.sShowPasswrodempty, "Warning", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            else
            {
                MessageBox.Show(TextResources.sShowPasswrodErrmsg, "Warning", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // The text is copied before the swap so the revealed box shows what was already typed.
            TextBoxPasswordCheck.Text = PasswordBoxPasswordCheck.Password;
            PasswordBoxPasswordCheck.Visibility = Visibility.Hidden;
            TextBoxPasswordCheck.Visibility = Visibility.Visible;
        }
        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            PasswordBoxPasswordCheck.Password = TextBoxPasswordCheck.Text;
            TextBoxPasswordCheck.Visibility = Visibility.Hidden;
            PasswordBoxPasswordCheck.Visibility = Visibility.Visible;
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if(e.Key == Key.Return)
            {
                ButtonOK_Click(sender, e);
            }
            else if(e.Key == Key.Escape)
            {
                // Closing without setting DialogResult makes ShowDialog return false.
                Close();
            }
        }
    }
}
