/*
 * Shows the activation dialog with the licence view model bound to it.
 */
using System.Windows;

namespace ProductIfaceDlg
{
    /// <summary>
    /// The activation window over the host's ActivateDlgData.
    /// </summary>
    public partial class ActivateWindow : Window
    {
        public ActivateWindow(ActivateData data)
        {
            InitializeComponent();
            var viewModel = new LicenseDlgViewModel(data, SOLO.PasswordBox);
            // Close goes through the window's Dispatcher, so the view model may raise the event
            // from another thread.
            viewModel.OnTerminateDialog += () => Dispatcher.Invoke(Close);
            DataContext = viewModel;
        }
    }
}
