/*
 * View model for a licensing dialog that shows license state and runs activation, deactivation and
 * floating-seat checkout and checkin through native functions. It is built either from a
 * LicenseData, which enables the page, USB and CLM host features, or from an ActivateData, which
 * leaves LicData null so those parts return defaults. Most display properties have no backing
 * field and are computed from CommonData.SD and the selected license source. Because of that,
 * every operation that changes license state ends by calling UpdateLicenseFields, which raises
 * change notifications for them. After each successful native call, m_soloData is replaced with
 * the refreshed CommonData.SD so the next call reads licenseHandle from current data.
 */
using GarreTro;
using ProductIfaceDlg.Properties;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace ProductIfaceDlg
{
    public class LicenseDlgViewModel : ObservableObject
    {
        /// <summary>
        /// Native entry points in ProductLevels.dll; each returns true on success, and callers show
        /// an error box or skip the refresh when they return false.
        /// </summary>
        [DllImport("ProductLevels.dll")]
        public static extern bool ScanServers(IntPtr licenseClassHandle);
        [DllImport("ProductLevels.dll")]
        public static extern bool ActivateCB(IntPtr licenseHandle, int licenseId, [In, MarshalAs(UnmanagedType.LPTStr)] string password);
        [DllImport("ProductLevels.dll")]
        public static extern bool DeactivateCB(IntPtr licenseHandle);
        [DllImport("ProductLevels.dll")]
        public static extern bool CheckoutSOLOCB(IntPtr licenseHandle);
        [DllImport("ProductLevels.dll")]
        public static extern bool CheckinSOLOCB(IntPtr licenseHandle);

        /// <summary>
        /// Pages the dialog can show; CurrentPage starts at Main, the default value, and only SOLO,
        /// USB and CLM change how selection and runnability are judged.
        /// </summary>
        public enum ActivePage
        {
            Main,
            Licenses,
            USB,
            SOLO,
            CLM,
        }

        /// <summary>
        /// The password is read straight from this control, trimmed, only when activation runs,
        /// rather than through a bound property.
        /// </summary>
        PasswordBox m_passwordCtrl;
        /// <summary>
        /// Working copy of the SOLO license data; its licenseHandle is what every native SOLO call
        /// receives.
        /// </summary>
        SOLOData m_soloData;

        /// <summary>
        /// Starts with an empty handler, so the delayed Invoke after activation has a target even
        /// when nothing subscribes.
        /// </summary>
        public delegate void TerminateDialog();
        // This callback is used for activation only.
        public event TerminateDialog OnTerminateDialog = () => { };

        /// <summary>
        /// Full license dialog constructor; the initializing flag stays set while CLMIsLocal and
        /// CLMIsNetwork get their first values, so their setters neither rewrite the host nor raise
        /// updates.
        /// </summary>
        public LicenseDlgViewModel(LicenseData data, PasswordBox passwordCtrl)
        {
            CommonData = data;
            LicData = data;
            m_soloData = data.SD;
            m_passwordCtrl = passwordCtrl;
            // The local test runs before the flag is set because it only reads LicData and has no
            // side effects.
            bool isLocal = ValidateClmIsLocalHost();
            m_initializingCLMIsLocal = true;
            CLMIsLocal = isLocal;
            CLMIsNetwork = !isLocal;
            // Store the initial CLM host from the configuration so we can restore it
            // if the user switches from network to local to network.
            m_tempCLMHost = LicData.Data.clmHost;
            m_initializingCLMIsLocal = false;
        }

        /// <summary>
        /// Activation-only constructor; LicData stays null, so CLM flags stay false and the USB and
        /// CLM properties fall back to their defaults.
        /// </summary>
        public LicenseDlgViewModel(ActivateData data, PasswordBox passwordCtrl)
        {
            CommonData = data;
            ActData = data;
            m_soloData = data.SD;
            m_passwordCtrl = passwordCtrl;
        }

        public ILicenseData CommonData { get; }
        public LicenseData LicData { get; }
        public ActivateData ActData { get; }

        /// <summary>
        /// These collections are null in activation mode.
        /// </summary>
        public ObservableCollection<LicenseInfo> Licenses => LicData?.Licenses;
        public ObservableCollection<LicenseInfo> LicensesUSB => LicData?.LicensesUSB;
        public ObservableCollection<LicenseInfo> LicensesCLM => LicData?.LicensesCLM;

        public bool ShowUSB => LicData?.Data.enableUSB ?? false;
        public bool ShowSOLO => LicData?.Data.enableSOLO ?? false;
        public bool ShowCLM => LicData?.Data.enableCLM ?? false;

        /// <summary>
        /// True only when DaysRemaining produced text and the source is one of the SOLO kinds; for
        /// example, a USB source never shows a period even if days text exists.
        /// </summary>
        public bool HasPeriod =>
            DaysRemaining != "" &&
            (SelectedSource == LicenseSource.SOLO_EXPIRED ||
            SelectedSource == LicenseSource.SOLO_DEMO ||
            SelectedSource == LicenseSource.SOLO_SUBSCRIPTION ||
            SelectedSource == LicenseSource.SOLO_FLOATINGSUBSCRIPTION ||
            SelectedSource == LicenseSource.SOLO_PERPETUAL ||
            SelectedSource == LicenseSource.SOLO_FLOATINGPERPETUAL ||
            SelectedSource == LicenseSource.SOLO_STANDALONE);

        /// <summary>
        /// Whether the license is floating.
        /// </summary>
        public bool IsFloating =>
            CommonData.SD.hasValidLicense &&
            !CommonData.SD.expired &&
            CommonData.SD.accessible &&
            (SelectedSource == LicenseSource.SOLO_FLOATINGSUBSCRIPTION ||
            SelectedSource == LicenseSource.SOLO_FLOATINGPERPETUAL);

        /// <summary>
        /// This gives whether there is a floating license and the software is checked out.
        /// </summary>
        public bool IsCheckedOut => IsFloating && CommonData.SD.isCheckedOut;

        /// <summary>
        /// This gives whether there is a floating license and the software is not checked out.
        /// </summary>
        public bool IsNotCheckedOut => IsFloating && !CommonData.SD.isCheckedOut;

        /// <summary>
        /// Builds the seat line, for example numAvailable 3 and totalAvailable 10 give the seats
        /// label, then ": 3", then the "of" text and 10; a total of 0 leaves off the "of" part.
        /// </summary>
        public string SeatsAvailable
        {
            get
            {
                var count = $"{Resources.License_Seats_Remaining}: {CommonData.SD.numAvailable}";
                if (CommonData.SD.totalAvailable != 0)
                    count += $" {Resources.Of_Text} {CommonData.SD.totalAvailable}";
                return count;
            }
        }

        /// <summary>
        /// With fewer than about 12 hours left it shows hours and minutes, otherwise whole days.
        /// For example, 150 minutes gives days = Round(0.104) = 0, so it shows 2 hours 30 minutes.
        /// 2160 minutes is 1.5 days, which Math.Round's default round-half-to-even turns into 2
        /// days. 720 minutes is exactly 0.5, which rounds to 0, so it shows 12 hours 0 minutes.
        /// </summary>
        public string CheckoutTimeRemaining
        {
            get
            {
                var totalMinutes = CommonData.SD.checkoutMinsRemaining;
                var minutes = totalMinutes % 60;
                var hours = (int)Math.Floor(totalMinutes / 60.0);
                var days = (int)Math.Round(totalMinutes / 60.0 / 24.0);
                if (days <= 0)
                    return $"{Resources.Checkout_Time_Remaining}: {hours} {Resources.Hours_Text} {minutes} {Resources.Minutes_Text}";
                return $"{Resources.Checkout_Time_Remaining}: {days} {Resources.Days_Text}";
            }
        }

        /// <summary>
        /// Needs problem text and also an inaccessible server or zero free seats in whichever of
        /// LicData or ActData is set.
        /// </summary>
        public bool SoloProblem => (SoloProblemText != "") && ((LicData != null && (!LicData.SD.accessible || LicData.SD.numAvailable == 0)) || (ActData != null && (!ActData.SD.accessible || ActData.SD.numAvailable == 0)));

        /// <summary>
        /// Reports a problem only for a valid license: no server access comes first, then no free
        /// seats while a floating license is not checked out.
        /// </summary>
        public string SoloProblemText
        {
            get
            {
                if (CommonData != null)
                {
                    if (CommonData.SD.hasValidLicense)
                    {
                        if (!CommonData.SD.accessible)
                            return Resources.Internet_Connection_Failed;
                        if (IsNotCheckedOut && CommonData.SD.numAvailable == 0)
                            return Resources.No_Seats_Available;
                    }
                }
                return "";
            }
        }

        /// <summary>
        /// Checked in order: expired, then time-limited sources showing days left, then an
        /// unchecked-out floating license showing maintenance days; any other case gives "", which
        /// also turns HasPeriod off.
        /// </summary>
        public string DaysRemaining
        {
            get
            {
                if (SelectedSource == LicenseSource.SOLO_EXPIRED)
                    return Resources.License_has_expired;
                if (SelectedSource == LicenseSource.SOLO_DEMO ||
                    SelectedSource == LicenseSource.SOLO_SUBSCRIPTION ||
                    SelectedSource == LicenseSource.SOLO_FLOATINGSUBSCRIPTION)
                    return $"{Resources.Days_Remaining}: {CommonData.DaysRemaining}";
                if (IsNotCheckedOut)
                    return $"{Resources.Maintenance_Days_Remaining}: {CommonData.DaysRemaining}";
                return "";
            }
        }

        /// <summary>
        /// runInExpired defaults to true in activation mode.
        /// </summary>
        public bool SoftwareIsRunnable
        {
            get
            {
                var runInExpired = LicData?.Data.runInExpiredMode ?? true;
                // On the USB and CLM pages, a source from another family makes the software not
                // runnable. A matching source falls through to the final check below.
                if (CurrentPage == ActivePage.USB)
                {
                    if (SelectedSource != LicenseSource.USB_LOCAL &&
                        SelectedSource != LicenseSource.USB_NETWORK)
                        return false;
                }
                else if (CurrentPage == ActivePage.CLM)
                {
                    if (SelectedSource != LicenseSource.CLM_FLOATING &&
                        SelectedSource != LicenseSource.CLM_NODELOCKED)
                        return false;
                }
                else if (CurrentPage == ActivePage.SOLO)
                {
                    // The SOLO page returns false only when three things all hold: there are no
                    // usable seats or remaining checkout time, expired mode is off, and the source
                    // is SOLO_EXPIRED.
                    if ((LicData != null && LicData.SD.accessible &&
                            (LicData.SD.numAvailable > 0 || (LicData.SD.isCheckedOut && LicData.SD.checkoutMinsRemaining > 0))) ||
                        runInExpired ||
                        SelectedSource != LicenseSource.SOLO_EXPIRED)
                        return true;
                    return false;
                }
                // Other pages, and USB or CLM pages with a matching source, are runnable if the
                // selected license is enabled, or the source is not expired, or expired mode is
                // allowed.
                return LicData?.Licenses?.Where(li => li.Selected)?.FirstOrDefault()?.Enabled == true ||
                    (SelectedSource != LicenseSource.SOLO_EXPIRED || runInExpired);
            }
        }

        /// <summary>
        /// Prefers the details from LicData's SOLO license, then ActData's license, and falls back
        /// to the not-licensed text when neither is set.
        /// </summary>
        public string SOLOLicenseDetails
        {
            get
            {
                if (LicData != null)
                {
                    LicData.GetSOLOLicense(out var soloLicense);
                    return soloLicense.licenseDetails;
                }
                if (ActData != null)
                {
                    return ActData.Data.license.licenseDetails;
                }
                return Resources.Not_Licensed;
            }
        }

        /// <summary>
        /// Appends a not-licensed line under the customer name when there is no valid license; this
        /// reads m_soloData, not CommonData.SD.
        /// </summary>
        public string SOLOLicenseCustomer
        {
            get
            {
                var cust = m_soloData.licenseCustomer;
                if (!m_soloData.hasValidLicense)
                    cust += "\n" + Resources.Not_Licensed;
                return cust;
            }
        }

        public bool HasDeactivatableLicense => m_soloData.hasDeactivatableLicense;

        public bool HasSOLOLicenseId => SOLOLicenseId.Length > 0;

        string m_propSOLOLicenseId = "";
        public string SOLOLicenseId
        {
            get
            {
                return m_propSOLOLicenseId;
            }
            set
            {
                // The setter raises HasSOLOLicenseId only when SetValue reports a change, because
                // that flag depends on the length of this id.
                if (SetValue(value, ref m_propSOLOLicenseId))
                    RaisePropertyChangedEvent("HasSOLOLicenseId");
            }
        }

        bool m_propHasSOLOPassword;
        public bool HasSOLOPassword
        {
            get
            {
                return m_propHasSOLOPassword;
            }
            set
            {
                SetValue(value, ref m_propHasSOLOPassword);
            }
        }

        bool m_propIsActivating;
        public bool IsActivating
        {
            get
            {
                return m_propIsActivating;
            }
            set
            {
                // Toggling this flag re-raises every SOLO notification, including IsActivating
                // itself, so bound controls re-evaluate while a command runs.
                if (SetValue(value, ref m_propIsActivating))
                {
                    UpdateSOLOFields();
                }
            }
        }

        bool m_propIsDeactivating;
        public bool IsDeactivating
        {
            get
            {
                return m_propIsDeactivating;
            }
            set
            {
                if (SetValue(value, ref m_propIsDeactivating))
                {
                    UpdateSOLOFields();
                }
            }
        }

        /// <summary>
        /// When there is no LicData, USB counts as local.
        /// </summary>
        public bool USBIsLocal => LicData?.IsUSBLocal ?? true;
        public bool USBIsNetwork => !USBIsLocal;

        /// <summary>
        /// Check if the CLM host is "localhost", "127.0.0.1", or if it's blank (treat blank
        /// the same as "localhost" since there must be something there).
        /// </summary>
        bool ValidateClmIsLocalHost()
        {
            if (LicData != null)
            {
                // Comparisons ignore case, so "LOCALHOST" also counts as local; a missing LicData
                // also counts as local.
                if (string.Compare(LicData.Data.clmHost, "localhost", true) != 0 &&
                    string.Compare(LicData.Data.clmHost, "127.0.0.1", true) != 0 &&
                    !string.IsNullOrWhiteSpace(LicData.Data.clmHost))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Set only while the CLM mode setters write CLMHost, so that write does not overwrite the
        /// remembered network host.
        /// </summary>
        bool m_changingCLMLocalState;
        bool m_propCLMIsLocal;
        bool m_initializingCLMIsLocal;
        bool m_propCLMIsNetwork;
        public bool CLMIsLocal
        {
            get
            {
                return m_propCLMIsLocal;
            }
            set
            {
                // Choosing local forces the host to "localhost" and leaves m_tempCLMHost holding
                // the previous network host for a later switch back.
                if (SetValue(value, ref m_propCLMIsLocal))
                {
                    if (!m_initializingCLMIsLocal)
                    {
                        if (value)
                        {
                            m_changingCLMLocalState = true;
                            CLMHost = "localhost";
                            m_changingCLMLocalState = false;
                        }
                        UpdateLicenseFields();
                    }
                }
            }
        }

        public bool CLMIsNetwork
        {
            get
            {
                return m_propCLMIsNetwork;
            }
            set
            {
                // Choosing network restores the remembered host. For example, with host "srv1",
                // switching to local sets "localhost", and switching back to network sets "srv1"
                // again.
                if (SetValue(value, ref m_propCLMIsNetwork))
                {
                    if (!m_initializingCLMIsLocal)
                    {
                        if (value)
                        {
                            m_changingCLMLocalState = true;
                            CLMHost = m_tempCLMHost;
                            m_changingCLMLocalState = false;
                        }
                        UpdateLicenseFields();
                    }
                }
            }
        }

        /// <summary>
        /// Initialized in the constructor with the value from the configuration file.
        /// </summary>
        string m_tempCLMHost = "localhost";
        /// <summary>
        /// Reads and writes go to LicData; in activation mode it reads "localhost" and ignores
        /// writes.
        /// </summary>
        public string CLMHost
        {
            get
            {
                return LicData?.Data.clmHost ?? "localhost";
            }
            set
            {
                // Only a real change is applied. After it, servers are rescanned and licenses
                // reloaded with the selection reset to index 0, unless the initializing flag is
                // set.
                if (LicData != null && value != LicData.Data.clmHost)
                {
                    LicData.SetCLMHost(value);
                    // Only store the host for temporary usage if we're not in the middle
                    // of setting the local or network state.
                    if (!m_changingCLMLocalState)
                        m_tempCLMHost = value;

                    // We don't want to change the licensing when the window initializes.
                    if (!m_initializingCLMIsLocal)
                    {
                        ScanServers(LicData.Data.licenseHandle);
                        RefreshLicenses(false);
                    }
                    UpdateLicenseFields();
                }
            }
        }

        /// <summary>
        /// The server list is stored in LicData; writes are dropped in activation mode and raise no
        /// notification here.
        /// </summary>
        public string Servers
        {
            get
            {
                return LicData?.Data.servers ?? "";
            }
            set
            {
                if (LicData != null)
                {
                    LicData.SetServers(value);
                }
            }
        }

        /// <summary>
        /// Re-queries nothing itself; it only announces that the computed properties may have
        /// changed so bindings read them again, then chains to the SOLO set.
        /// </summary>
        void UpdateLicenseFields()
        {
            RaisePropertyChangedEvent("Licenses");
            RaisePropertyChangedEvent("LicensesUSB");
            RaisePropertyChangedEvent("USBIsLocal");
            RaisePropertyChangedEvent("USBIsNetwork");
            RaisePropertyChangedEvent("CLMIsLocal");
            RaisePropertyChangedEvent("CLMIsNetwork");
            RaisePropertyChangedEvent("CLMHost");
            RaisePropertyChangedEvent("SelectedEdition");
            RaisePropertyChangedEvent("SelectedSourceName");
            RaisePropertyChangedEvent("SelectedSource");
            RaisePropertyChangedEvent("EditionVisible");
            RaisePropertyChangedEvent("SourceNameVisible");
            RaisePropertyChangedEvent("SoftwareIsRunnable");
            UpdateSOLOFields();
        }

        /// <summary>
        /// Lists the SOLO-related computed properties; a property added to that display must be
        /// named here, or the view will not refresh it.
        /// </summary>
        void UpdateSOLOFields()
        {
            RaisePropertyChangedEvent("HasSOLOLicenseId");
            RaisePropertyChangedEvent("HasDeactivatableLicense");
            RaisePropertyChangedEvent("SOLOLicenseCustomer");
            RaisePropertyChangedEvent("SOLOLicenseId");
            RaisePropertyChangedEvent("HasSOLOPassword");
            RaisePropertyChangedEvent("HasPeriod");
            RaisePropertyChangedEvent("DaysRemaining");
            RaisePropertyChangedEvent("IsFloating");
            RaisePropertyChangedEvent("IsCheckedOut");
            RaisePropertyChangedEvent("IsNotCheckedOut");
            RaisePropertyChangedEvent("CheckoutTimeRemaining");
            RaisePropertyChangedEvent("SeatsAvailable");
            RaisePropertyChangedEvent("SoloProblem");
            RaisePropertyChangedEvent("SoloProblemText");
            RaisePropertyChangedEvent("IsActivating");
            RaisePropertyChangedEvent("IsDeactivating");
        }

        /// <summary>
        /// Selects by the license's LicenseIdx and refreshes bindings; it does nothing in
        /// activation mode.
        /// </summary>
        public void SelectLicense(LicenseInfo li)
        {
            if (LicData != null)
            {
                LicData.UpdateSelectedLicense(li.LicenseIdx);
                UpdateLicenseFields();
            }
        }

        /// <summary>
        /// The page feeds the SOLO flag passed to SelectedSource and related calls, so a page
        /// change can change the source and everything derived from it.
        /// </summary>
        public ActivePage CurrentPage
        {
            get
            {
                return m_propCurrentPage;
            }
            set
            {
                if (SetValue(value, ref m_propCurrentPage))
                {
                    UpdateLicenseFields();
                }
            }
        }
        ActivePage m_propCurrentPage;

        public string SelectedEdition
        {
            get
            {
                // When CommonData is null, the edition falls back to the expired-source text.
                return CommonData?.SelectedEditionName(CurrentPage == ActivePage.SOLO) ?? Resources.LicenseSource_SOLO_Expired;
            }
        }

        public string SelectedSourceName
        {
            get
            {
                return CommonData?.SelectedSourceName(CurrentPage == ActivePage.SOLO) ?? Resources.LicenseSource_SOLO_Expired;
            }
        }

        public LicenseSource SelectedSource
        {
            get
            {
                return CommonData?.SelectedSource(CurrentPage == ActivePage.SOLO) ?? LicenseSource.SOLO_EXPIRED;
            }
        }

        public bool EditionVisible
        {
            get
            {
                return !string.IsNullOrWhiteSpace(SelectedEdition);
            }
        }

        public bool SourceNameVisible
        {
            get
            {
                return !string.IsNullOrWhiteSpace(SelectedSourceName);
            }
        }

        /// <summary>
        /// Before re-applying the selection, it writes "localhost" to the data when the CLM page is
        /// in local mode. The native selection is re-applied, but no notifications are raised.
        /// </summary>
        public void ValidateSelectedLicense()
        {
            if (LicData != null)
            {
                if (CurrentPage == ActivePage.CLM && CLMIsLocal)
                    LicData.SetCLMHost("localhost");
                LicData.GetSelectedLicense(CurrentPage == ActivePage.SOLO, out var idx);
                LicData.UpdateSelectedLicense(idx);
            }
        }

        /// <summary>
        /// After the reload, the selection is reset to the first license. Notifications are raised
        /// even in activation mode, where no reload happens.
        /// </summary>
        public void RefreshLicenses(bool reaquire)
        {
            if (LicData != null)
            {
                LicData.RefreshLicenseData(reaquire);
                LicData.UpdateSelectedLicense(0);
            }
            UpdateLicenseFields();
        }

        #region Commands

        #region ActivateSolo

        ICommand m_cmdActivateSOLO;
        /// <summary>
        /// If a deactivatable license exists, the user must confirm and succeed at deactivating it
        /// first; a refusal or failure stops activation.
        /// </summary>
        public ICommand ActivateSOLOCmd => m_cmdActivateSOLO ?? (m_cmdActivateSOLO = new RelayCommand(() =>
        {
            try
            {
                IsActivating = true;
                if (m_soloData.hasDeactivatableLicense)
                {
                    if (!DoDeactivate(Resources.Deactivate_Before_Activate_Warning))
                        return;
                    // Need a delay to give time for the button to change In order for the UI
                    // to be correctly updated.
                    Task.Delay(TimeSpan.FromMilliseconds(250.0))
                        .ContinueWith(t => ThreadTools.ExecuteOnUIThread(() => DoActivate(), DispatcherPriority.Normal));
                    // The finally block clears IsActivating as soon as the command returns, before
                    // the delayed DoActivate runs on the UI thread.
                    return;
                }
                DoActivate();
            }
            finally
            {
                IsActivating = false;
            }
        }));

        /// <summary>
        /// Returns false without touching the license if the user does not answer Yes. On success
        /// it refreshes data and notifies ActData; on failure it shows an error and returns false.
        /// </summary>
        bool DoDeactivate(string message)
        {
            if (MessageBox.Show(message, Resources.Warning_Title, MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes)
                return false;

            var result = DeactivateCB(m_soloData.licenseHandle);
            if (result)
            {
                CommonData.RefreshLicenseData(false);
                // The new data replaces the working copy so later calls use its license handle.
                m_soloData = CommonData.SD;
                UpdateLicenseFields();
                if (ActData != null)
                    ActData.UpdateLicenseChanged(true);
            }
            else
            {
                MessageBox.Show(Resources.Deactivation_Error, Resources.Error_Title, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            return result;
        }

        void DoActivate()
        {
            // If the id text is not a number, TryParse leaves id at 0 and that value is still sent
            // to the native call.
            int.TryParse(SOLOLicenseId.Trim(), out var id);
            bool activated = ActivateCB(m_soloData.licenseHandle, id, m_passwordCtrl.Password.Trim());
            // We refresh the license data to show the updated information, even if it fails.
            CommonData.RefreshLicenseData(false);
            m_soloData = CommonData.SD;
            // In the full dialog the SOLO license is selected after the attempt, whether it
            // succeeded or not.
            if (LicData != null)
                LicData.SelectSOLO();
            UpdateLicenseFields();
            if (ActData != null)
            {
                ActData.UpdateLicenseChanged(true);
                // The activation window doesn't refresh anything when the dialog closes, so this
                // is just to give time to the user to see if there's an error message, and then close.
                Task.Delay(TimeSpan.FromSeconds(3)).ContinueWith(t => OnTerminateDialog?.Invoke());
            }
            // The failure box is shown after the close timer has started, so in activation mode
            // the dialog may close about three seconds after the attempt even while the box is
            // open.
            if (!activated)
                MessageBox.Show(Resources.Activation_Error, Resources.Error_Title, MessageBoxButton.OK, MessageBoxImage.Error);
        }
        #endregion

        #region DeactivateSolo

        ICommand m_cmdDeactivateSOLO;
        /// <summary>
        /// The deactivate command wraps DoDeactivate in the IsDeactivating flag; the result is not
        /// used because DoDeactivate already reports failure to the user.
        /// </summary>
        public ICommand DeactivateSOLOCmd => m_cmdDeactivateSOLO ?? (m_cmdDeactivateSOLO = new RelayCommand(() =>
        {
            try
            {
                IsDeactivating = true;
                DoDeactivate(Resources.Deactivate_Warning);
            }
            finally
            {
                IsDeactivating = false;
            }
        }));

        #endregion

        #region CheckoutSoloFloating

        ICommand m_cmdCheckoutSOLOFloating;
        /// <summary>
        /// Checks out a floating seat; on success, data is refreshed, m_soloData is replaced and
        /// ActData is told that the license changed.
        /// </summary>
        public ICommand CheckoutSOLOFloatingCmd => m_cmdCheckoutSOLOFloating ?? (m_cmdCheckoutSOLOFloating = new RelayCommand(() =>
        {
            if (CheckoutSOLOCB(m_soloData.licenseHandle))
            {
                CommonData.RefreshLicenseData(false);
                m_soloData = CommonData.SD;
                UpdateLicenseFields();
                if (ActData != null)
                    ActData.UpdateLicenseChanged(true);
            }
            else
            {
                MessageBox.Show(Resources.Checkout_Error, Resources.Error_Title, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }));
        #endregion

        #region CheckinSoloFloating

        ICommand m_cmdCheckinSOLOFloating;
        /// <summary>
        /// Returns a checked-out floating seat using the same refresh steps as checkout; on failure
        /// only an error box is shown and the data is left as it was.
        /// </summary>
        public ICommand CheckinSOLOFloatingCmd => m_cmdCheckinSOLOFloating ?? (m_cmdCheckinSOLOFloating = new RelayCommand(() =>
        {
            if (CheckinSOLOCB(m_soloData.licenseHandle))
            {
                CommonData.RefreshLicenseData(false);
                m_soloData = CommonData.SD;
                UpdateLicenseFields();
                if (ActData != null)
                    ActData.UpdateLicenseChanged(true);
            }
            else
            {
                MessageBox.Show(Resources.Checkin_Error, Resources.Error_Title, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }));
        #endregion
        #endregion
    }
}
