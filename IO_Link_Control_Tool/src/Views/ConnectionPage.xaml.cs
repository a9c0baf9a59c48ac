using System.Windows.Controls;

namespace SolvoTra.IO_Link_Control_Tool.Views
{
    /// <summary>
    /// Shown by ConnectionSetupWindow while it connects to a master: what is being done, with a
    /// running progress bar.
    /// </summary>
    public partial class ConnectionPage : Page
    {
        public ConnectionPage()
        {
            InitializeComponent();
        }

        public string ProcessMessage
        {
            get => TextBlockProcessMessage.Text;
            set => TextBlockProcessMessage.Text = value ?? string.Empty;
        }

        /// <summary>
        /// Clears the page for the next connection attempt.
        /// </summary>
        public void ResetView()
        {
            ProcessMessage = string.Empty;
        }
    }
}
