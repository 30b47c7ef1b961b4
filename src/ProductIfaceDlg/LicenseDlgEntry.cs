using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Interop;

namespace ProductIfaceDlg
{
    /// <summary>
    /// The entries that the product calls through ProductLevels, with a pointer to its block.
    /// </summary>
    public static class LicenseDlgEntry
    {
        /// <summary>
        /// Lets the user choose a licence over the host's LicenseDlgData; the choice reaches the host through its block.
        /// </summary>
        public static LicExitCode ShowLicenseDlg(IntPtr licenseDlgData)
        {
            var data = new LicenseData(licenseDlgData);
            if (!data.Data.skipDlg && !ShowLicenseWindow(data))
                return LicExitCode.eLOR_CANCEL;
            return ExitCode(data.GetSelectedLicense(false).source);
        }

        /// <summary>
        /// Lets the user activate a SOLO licence over the host's ActivateDlgData; the host reads licenseChanged from its block.
        /// </summary>
        public static void ShowActivateDlg(IntPtr activateDlgData)
        {
            EnsureApplication();
            var data = new ActivateData(activateDlgData);
            var window = new ActivateWindow(data);
            new WindowInteropHelper(window).Owner = data.Data.parentWnd;
            window.ShowDialog();
        }

        // Kept apart so that the skipDlg path names no window type.
        [MethodImpl(MethodImplOptions.NoInlining)]
        static bool ShowLicenseWindow(LicenseData data)
        {
            EnsureApplication();
            var window = new LicenseWindow(data);
            new WindowInteropHelper(window).Owner = data.ParentWnd;
            return window.ShowDialog() == true;
        }

        // A native host has no WPF Application: make one, so that ThreadTools reaches the dialog's thread.
        static void EnsureApplication()
        {
            if (Application.Current == null)
                new Application { ShutdownMode = ShutdownMode.OnExplicitShutdown };
        }

        static LicExitCode ExitCode(LicenseSource source)
        {
            switch (source)
            {
                case LicenseSource.SOLO_DEMO: return LicExitCode.eLOR_DEMO;
                case LicenseSource.SOLO_PERPETUAL: return LicExitCode.eLOR_PERPETUAL;
                case LicenseSource.SOLO_SUBSCRIPTION: return LicExitCode.eLOR_SUBSCRIPTION;
                case LicenseSource.SOLO_STANDALONE: return LicExitCode.eLOR_STANDALONE;
                case LicenseSource.SOLO_FLOATINGPERPETUAL: return LicExitCode.eLOR_FLOATINGPERPETUAL;
                case LicenseSource.SOLO_FLOATINGSUBSCRIPTION: return LicExitCode.eLOR_FLOATINGSUBSCRIPTION;
                case LicenseSource.USB_LOCAL:
                case LicenseSource.USB_NETWORK: return LicExitCode.eLOR_USB;
                case LicenseSource.CLM_FLOATING:
                case LicenseSource.CLM_NODELOCKED: return LicExitCode.eLOR_CLM;
                default: return LicExitCode.eLOR_EXPIRED;
            }
        }
    }
}
