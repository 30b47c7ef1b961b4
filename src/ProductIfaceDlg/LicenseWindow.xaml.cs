/*
 * Code-behind for the licence window: passes page changes, list choices, reloads and Run on to the
 * shared view model.
 */
using System.Windows;
using System.Windows.Controls;

namespace ProductIfaceDlg
{
    /// <summary>
    /// The licence window over the host's LicenseDlgData.
    /// </summary>
    public partial class LicenseWindow : Window
    {
        readonly LicenseDlgViewModel m_viewModel;

        public LicenseWindow(LicenseData data)
        {
            InitializeComponent();
            DataContext = m_viewModel = new LicenseDlgViewModel(data, SOLO.PasswordBox);
        }

        void OnPageChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged bubbles up from inner selectors such as the licence lists, so only
            // the Pages control's own change counts; its index is cast to ActivePage, so the page
            // order must match that enum.
            if (e.OriginalSource == Pages)
                m_viewModel.CurrentPage = (LicenseDlgViewModel.ActivePage)Pages.SelectedIndex;
        }

        void OnLicenseChosen(object sender, SelectionChangedEventArgs e)
        {
            // A cleared selection gives no LicenseInfo and is skipped.
            if (((ListView)sender).SelectedItem is LicenseInfo license)
                m_viewModel.SelectLicense(license);
            // Stops the list's selection change from routing further up.
            e.Handled = true;
        }

        void OnReloadEntitlements(object sender, RoutedEventArgs e)
        {
            m_viewModel.RefreshLicenses(true);
        }

        void OnRun(object sender, RoutedEventArgs e)
        {
            m_viewModel.ValidateSelectedLicense();
            // Setting DialogResult closes the window and makes ShowDialog return true; otherwise
            // ShowLicenseDlg reports eLOR_CANCEL.
            DialogResult = true;
        }
    }
}
