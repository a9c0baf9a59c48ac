/*
 * Code-behind that only loads the control's XAML layout, adding no logic or data context.
 */
using System.Windows.Controls;

namespace SolvoTra.IO_Link_Control_Tool.User_Controls
{
    /// <summary>
    /// Interaction logic for WPortUserControl.xaml
    /// </summary>
    public partial class WPortUserControl : UserControl
    {
        public WPortUserControl()
        {
            InitializeComponent();
        }
    }
}
