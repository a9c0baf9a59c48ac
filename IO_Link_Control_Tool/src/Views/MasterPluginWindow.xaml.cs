/*
 * Shows a master plugin's control in its own draggable window. The constructor subscribes to the
 * plugin instance's OnClose so the plugin can close the window. Window_Closing undoes both that
 * subscription and the control's attachment to MainGrid, so the same control can be hosted again
 * later.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;
using SolvoTra.IO_Link_Control_Tool.ViewModels;

namespace SolvoTra.IO_Link_Control_Tool.Views
{
    public partial class MasterPluginWindow
    {
        public MasterPluginViewModel_t MasterPluginViewModel { get; }
            
        public MasterPluginWindow(MasterPluginViewModel_t masterPluginViewModel)
        {
            MasterPluginViewModel = masterPluginViewModel ?? throw new ArgumentNullException(nameof(masterPluginViewModel));

            InitializeComponent();

            MasterPluginViewModel.PluginInstance.OnClose += PluginInstance_OnClose;

            Title = MasterPluginViewModel.Name;

            // NaN means the control sets no minimum, so the window keeps its own.
            if (!double.IsNaN(MasterPluginViewModel.Control.MinWidth)) MinWidth = MasterPluginViewModel.Control.MinWidth;
            if (!double.IsNaN(MasterPluginViewModel.Control.MinHeight)) MinHeight = MasterPluginViewModel.Control.MinHeight;

            MainGrid.Children.Add(MasterPluginViewModel.Control);
        }

        private void PluginInstance_OnClose()
        {
            Close();
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            // Lets a left press anywhere that the content does not handle move the window.
            DragMove();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            MasterPluginViewModel.PluginInstance.OnClose -= PluginInstance_OnClose;
            MainGrid.Children.Remove(MasterPluginViewModel.Control);
        }
    }
}
