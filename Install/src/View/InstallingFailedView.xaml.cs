/*
 * Shows the install-failed screen: it makes the main window's close control visible while the view
 * is up, collapses it again on unload, passes retry clicks to the view model, and clips buttons to
 * rounded corners.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Install.ViewModel;
namespace Install.View
{
    public partial class InstallingFailedView : UserControl
    {
        public InstallingFailedView()
        {
            InitializeComponent();
            (Application.Current.MainWindow as MainWindow).close.Visibility = Visibility.Visible;
            // Without this handler, the close control would stay visible after the view is
            // replaced.
            this.Unloaded += InstallingFailedView_Unloaded;
        }
        void InstallingFailedView_Unloaded(object sender, RoutedEventArgs e)
        {
            (Application.Current.MainWindow as MainWindow).close.Visibility = Visibility.Collapsed;
        }
        /// <summary>
        /// Retry logic lives entirely in the view model's Retry method.
        /// </summary>
        private void Retry_Click(object sender, RoutedEventArgs e)
        {
            (DataContext as InstallingFailedViewModel).Retry();
        }
        /// <summary>
        /// Rebuilds the rounded clip on each resize so the 8-pixel corners follow the button's
        /// current size.
        /// </summary>
        private void Button_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            (sender as FrameworkElement).Clip = new RectangleGeometry()
            {
                Rect = new Rect(0, 0, e.NewSize.Width, e.NewSize.Height),
                RadiusX = 8,
                RadiusY = 8,
            };
        }
    }
}
