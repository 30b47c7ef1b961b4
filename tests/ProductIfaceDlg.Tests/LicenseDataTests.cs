/*
 * Checks LicenseData and ActivateData against blocks made with HostBlock. Each test writes a
 * block, builds the data object over it and reads the block again to see what was written back.
 * The tests cover loading, refreshing, selecting, cutting strings and activation.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using ProductIfaceDlg;
using Xunit;
using static ProductIfaceDlg.Tests.HostBlock;

namespace ProductIfaceDlg.Tests
{
    public class LicenseDataTests
    {
        /// <summary>
        /// Index 0 is expired, 3 is not functional, and 1, 2 and 4 can run; the tests below rely on
        /// this order.
        /// </summary>
        static readonly LicenseDetails[] s_licenses =
        {
            License(LicenseSource.SOLO_PERPETUAL, "Expired Pro", expired: true),
            License(LicenseSource.USB_LOCAL, "USB Pro"),
            License(LicenseSource.CLM_FLOATING, "CLM Pro"),
            License(LicenseSource.USB_NETWORK, "USB Net", functional: false),
            License(LicenseSource.SOLO_SUBSCRIPTION, "SOLO Pro"),
        };

        [Fact]
        public void LoadsTheHostsLicensesAndSelection()
        {
            var data = new LicenseData(LicenseDlg(2, SOLO(1), s_licenses));

            Assert.Equal(new[] { 0, 1, 2, 3, 4 }, data.Licenses.Select(l => l.LicenseIdx));
            // The USB list keeps index 3 although it can't run, so the lists are split by source,
            // not by Enabled.
            Assert.Equal(new[] { 1, 3 }, data.LicensesUSB.Select(l => l.LicenseIdx));
            Assert.Equal(new[] { 2 }, data.LicensesCLM.Select(l => l.LicenseIdx));
            // True because index 1 is a USB_LOCAL licence.
            Assert.True(data.IsUSBLocal);
            Assert.True(data.HasCLMLicenses);
            Assert.Equal(new[] { 2 }, data.Licenses.Where(l => l.Selected).Select(l => l.LicenseIdx));

            // The host's choice can't run: the first licence that can is selected.
            data = new LicenseData(LicenseDlg(0, SOLO(1), s_licenses));
            // Index 0 is expired, so index 1 is the first entry that can run.
            Assert.Equal(new[] { 1 }, data.Licenses.Where(l => l.Selected).Select(l => l.LicenseIdx));
            Assert.Equal(1, data.SelectedLicenseIdx);
        }

        [Fact]
        public void RefreshThroughProductLevelsImportsWhatTheHostChanged()
        {
            var block = LicenseDlg(1, SOLO(1), s_licenses);
            var data = new LicenseData(block);

            // The host changes its block behind the dialog: count 3 drops indices 3 and 4, and the
            // SOLO data now shows 4 free seats.
            var changed = HostBlock.Set(Read<LicenseDlgData>(block), "licenseCount", 3, "selectedLicenseIdx", 2, "activationData", SOLO(4));
            Marshal.StructureToPtr(changed, block, false);
            // Only the explicit refresh picks up the change written into the same memory.
            data.RefreshLicenseData(true);

            Assert.Equal(3, data.Licenses.Count);
            Assert.Equal(new[] { 2 }, data.Licenses.Where(l => l.Selected).Select(l => l.LicenseIdx));
            Assert.Equal(4, data.SD.numAvailable);
        }

        [Fact]
        public void SelectingALicenseWritesItBackToTheHost()
        {
            var block = LicenseDlg(1, SOLO(1), s_licenses);
            var data = new LicenseData(block);

            data.UpdateSelectedLicense(2);
            Assert.Equal(2, Read<LicenseDlgData>(block).selectedLicenseIdx);
            Assert.Equal(new[] { 2 }, data.Licenses.Where(l => l.Selected).Select(l => l.LicenseIdx));

            // Index 5 is past the five licences, so the block gets -1 and no row stays selected.
            data.UpdateSelectedLicense(5);
            Assert.Equal(-1, Read<LicenseDlgData>(block).selectedLicenseIdx);
            Assert.DoesNotContain(data.Licenses, l => l.Selected);
        }

        [Fact]
        public void SelectedLicenseIsEmptyWhenItCannotRunAndSOLOOnTheSOLOPage()
        {
            var block = LicenseDlg(1, SOLO(1), s_licenses);
            var data = new LicenseData(block);

            // Index 3 is not functional, so the result is an empty licence with source SOLO_NONE
            // and details "---"; index 0, which is expired, gives the same.
            data.UpdateSelectedLicense(3);
            Assert.Equal(LicenseSource.SOLO_NONE, data.GetSelectedLicense(false).source);
            Assert.Equal("---", data.GetSelectedLicense(false).licenseDetails);
            data.UpdateSelectedLicense(0);
            Assert.Equal(LicenseSource.SOLO_NONE, data.GetSelectedLicense(false).source);

            data.UpdateSelectedLicense(1);
            Assert.Equal("USB Pro", data.SelectedEditionName(false));
            // On the SOLO page the answer is the first SOLO entry, index 0, although it is
            // expired, while off that page the USB choice stays.
            Assert.Equal(LicenseSource.SOLO_PERPETUAL, data.GetSelectedLicense(true, out var index).source);
            Assert.Equal(0, index);

            data.UpdateSelectedLicense(2);
            // SelectSOLO writes index 4, the SOLO subscription that can run, not the expired index
            // 0.
            data.SelectSOLO();
            Assert.Equal(4, Read<LicenseDlgData>(block).selectedLicenseIdx);
        }

        [Fact]
        public void ServersAndCLMHostAreCutAndReachTheHost()
        {
            var block = LicenseDlg(1, SOLO(1), s_licenses);
            var data = new LicenseData(block);

            // Data keeps 100 characters of servers and 50 of the CLM host; the block is checked
            // only by prefix, so the test does not fix how many characters the marshalled field
            // holds.
            data.SetServers(new string('s', 120));
            data.SetCLMHost("clm.example");
            Assert.Equal(100, data.Data.servers.Length);
            Assert.Equal("clm.example", Read<LicenseDlgData>(block).clmHost);
            Assert.StartsWith(new string('s', 90), Read<LicenseDlgData>(block).servers);

            data.SetCLMHost(new string('h', 70));
            Assert.Equal(50, data.Data.clmHost.Length);
            Assert.StartsWith(new string('h', 40), Read<LicenseDlgData>(block).clmHost);
        }

        [Fact]
        public void FloatingSOLOWithNoFreeSeatShowsAsExpired()
        {
            var floating = License(LicenseSource.SOLO_FLOATINGPERPETUAL, "Floating Pro");

            // With no free seat and nothing checked out, the floating SOLO licence shows as
            // "Expired"; once checked out it shows its own source name.
            ILicenseData data = new LicenseData(LicenseDlg(0, SOLO(0), floating));
            Assert.Equal("Expired", data.SelectedSourceName(false));

            data = new LicenseData(LicenseDlg(0, SOLO(0, isCheckedOut: true), floating));
            Assert.Equal("Floating Perpetual", data.SelectedSourceName(false));
        }

        [Fact]
        public void ActivateDataReadsItsBlockAndTellsTheHostTheLicenseChanged()
        {
            var block = ActivateDlg(SOLO(1), License(LicenseSource.SOLO_SUBSCRIPTION, "SOLO Pro"));
            var data = new ActivateData(block);

            Assert.Equal("SOLO Pro", data.SelectedEditionName(false));
            Assert.Equal("Subscription", data.SelectedSourceName(false));
            Assert.Equal(12, data.DaysRemaining);
            // Building ActivateData does not write to the block, so licenseChanged stays false
            // until UpdateLicenseChanged.
            Assert.False(Read<ActivateDlgData>(block).licenseChanged);

            data.UpdateLicenseChanged(true);
            Assert.True(Read<ActivateDlgData>(block).licenseChanged);
        }
    }
}
