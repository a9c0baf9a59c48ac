/*
 * Shows a dismissible banner. SetNotification stores the text in upper case along with its type.
 * The private view model turns the type into a border colour and a visibility that the XAML binds
 * to, and the hide button sets the type back to None.
 */
using System.Windows;
using System.Windows.Media;
using SolvoTra.ControlTool.Shared.ViewModels;

namespace SolvoTra.IO_Link_Control_Tool.User_Controls
{
    public partial class NotificationUserControl : System.Windows.Controls.UserControl
    {
        private readonly NotificationControlViewModel_t _notificationControlViewModel = new NotificationControlViewModel_t();

        public NotificationUserControl()
        {
            InitializeComponent();
            DataContext = _notificationControlViewModel;
        }

        public void SetNotification(NotificationType notificationType, string text)
        {
            // text must not be null, since ToUpper is called on it.
            _notificationControlViewModel.NotificationText = text.ToUpper();
            _notificationControlViewModel.NotificationType = notificationType;
        }

        private void ButtonHideNotification_Click(object sender, RoutedEventArgs e)
        {
            // None hides the banner and clears its border colour; the text is left as it was.
            _notificationControlViewModel.NotificationType = NotificationType.None;
        }

        private class NotificationControlViewModel_t : ViewModelBase_t
        {
            private NotificationType _notificationType;
            private string _notificationText;

            /// <summary>
            /// The setter also raises change notifications for NotificationBorderBrush and
            /// ControlVisibility, because both are computed from this value and have no setters of
            /// their own.
            /// </summary>
            public NotificationType NotificationType
            {
                get => _notificationType;
                set
                {
                    _notificationType = value;
                    OnPropertyChanged(nameof(NotificationType));
                    OnPropertyChanged(nameof(NotificationBorderBrush));
                    OnPropertyChanged(nameof(ControlVisibility));
                }
            }

            public string NotificationText
            {
                get => _notificationText;
                set
                {
                    _notificationText = value;
                    OnPropertyChanged(nameof(NotificationText));
                }
            }

            /// <summary>
            /// Notification gives blue, Warning yellow and Error red; None or any value outside the
            /// enum falls to the default, transparent.
            /// </summary>
            public SolidColorBrush NotificationBorderBrush
            {
                get
                {
                    switch (NotificationType)
                    {
                        default:
                            return Brushes.Transparent;
                        case NotificationType.Notification:
                            return Brushes.Blue;
                        case NotificationType.Warning:
                            return Brushes.Yellow;
                        case NotificationType.Error:
                            return Brushes.Red;
                    }
                }
            }

            /// <summary>
            /// Only the three message types are visible. None and any other value give Hidden,
            /// which in WPF still keeps the banner's layout space.
            /// </summary>
            public Visibility ControlVisibility
            {
                get
                {
                    switch (NotificationType)
                    {
                        default:
                            return Visibility.Hidden;
                        case NotificationType.Notification:
                        case NotificationType.Warning:
                        case NotificationType.Error:
                            return Visibility.Visible;
                    }
                }
            }
        }

        public enum NotificationType
        {
            /// <summary>
            /// None is 0, the default value of the backing field, so a new view model starts
            /// hidden.
            /// </summary>
            None = 0,
            Notification = 1,
            Warning = 2,
            Error = 3
        }
    }
}
