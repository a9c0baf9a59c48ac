/*
 * Lets the user pick one of three user roles by clicking named borders, starting from the role
 * passed in. It closes after any click, with a dialog result of true only when the role actually
 * changed.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SolvoTra.IOLink.IODD.Types;

namespace SolvoTra.IO_Link_Control_Tool.Views
{
    /// <summary>
    /// Interaction logic for UserRoleSelectorWindow.xaml
    /// </summary>
    public partial class UserRoleSelectorWindow : Window
    {
        public UserRole SelectedUserRole { get; protected set; }
        public UserRoleSelectorWindow( UserRole userRole)
        {
            InitializeComponent();
            SelectedUserRole = userRole;
        }

        private void Border_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Stays false when the sender is not a Border, when its name matches none of the
            // three, or when the clicked role is already selected.
            bool roleSelected = false;
            Border border = sender as Border;
            if (border != null)
            {
                if (border.Name.Equals("ButtonObserver"))
                {
                    if (SelectedUserRole != UserRole.Observer)
                    {
                        SelectedUserRole = UserRole.Observer;
                        roleSelected = true;
                    }
                }
                else if(border.Name.Equals("ButtonMaitenance"))
                {
                    if (SelectedUserRole != UserRole.Maintenance)
                    {
                        SelectedUserRole = UserRole.Maintenance;
                        roleSelected = true;
                    }
                }
                else if (border.Name.Equals("ButtonSpecialist"))
                {
                    if (SelectedUserRole != UserRole.Specialist)
                    {
                        SelectedUserRole = UserRole.Specialist;
                        roleSelected = true;
                    }
                }
            }

            // Setting DialogResult works only when the window was opened with ShowDialog; there, a
            // true result means SelectedUserRole holds a new role.
            DialogResult = roleSelected;
            Close();
        }
    }
}
