using System.Windows;
using System.Windows.Controls;

namespace ProductIfaceDlg
{
    /// <summary>
    /// The SOLO part that the licence and activation windows share.
    /// </summary>
    public partial class SOLOPanel : UserControl
    {
        public SOLOPanel()
        {
            InitializeComponent();
        }

        public PasswordBox PasswordBox => Password;

        void OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            ((LicenseDlgViewModel)DataContext).HasSOLOPassword = Password.Password.Length > 0;
        }
    }
}
