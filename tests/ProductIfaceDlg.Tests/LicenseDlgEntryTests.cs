/*
 * Checks that ShowLicenseDlg with skipDlg set opens no window and returns the code of the host's
 * selection.
 */
using ProductIfaceDlg;
using Xunit;
using static ProductIfaceDlg.Tests.HostBlock;

namespace ProductIfaceDlg.Tests
{
    public class LicenseDlgEntryTests
    {
        [Fact]
        public void SkippedDialogReturnsTheCodeOfTheSelectedLicense()
        {
            var licenses = new[]
            {
                License(LicenseSource.SOLO_SUBSCRIPTION, "SOLO Pro"),
                License(LicenseSource.CLM_NODELOCKED, "CLM Pro"),
            };
            // Reads a built block, sets skipDlg and writes a new block from it.
            var block = Write(Set(Read<LicenseDlgData>(LicenseDlg(1, SOLO(1), licenses)), "skipDlg", true));

            // Index 1 is CLM_NODELOCKED, which ExitCode maps to eLOR_CLM.
            Assert.Equal(LicExitCode.eLOR_CLM, LicenseDlgEntry.ShowLicenseDlg(block));
        }
    }
}
