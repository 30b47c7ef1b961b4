/*
 * Builds a SOLO block and three licences, copies them as LicenseDlgData into unmanaged memory and
 * passes the pointer to LicenseDlgEntry.ShowLicenseDlg. It then reads the structure back from the
 * same memory to see the selection. Unless skipDlg was given, it does the same with an
 * ActivateDlgData block and ShowActivateDlg. Set fills fields by name and Write copies a filled
 * value into a block. A block must be written before an entry gets its pointer and read again only
 * after the entry returns.
 */
using System;
using System.Runtime.InteropServices;
using ProductIfaceDlg;

namespace ExampleHost
{
    /// <summary>
    /// Does the product's part: fills its blocks, calls the dialog's entries and reads back what they wrote.
    /// Run with "skipDlg" to set the product's skipDlg, so that no window opens.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            bool skipDlg = Array.IndexOf(args, "skipDlg") >= 0;
            var solo = Set(new SOLOData(), "hasValidLicense", true, "accessible", true, "daysRemaining", 385,
                "licenseCustomer", "Example Customer");
            // The array has the full CEXPR_MaxLicenses length, but only the first three entries
            // are filled; licenseCount 3 tells the dialog how many count.
            var licenses = new LicenseDetails[LicenseConstants.CEXPR_MaxLicenses];
            licenses[0] = new LicenseDetails("24.0", "Professional", "", LicenseSource.SOLO_SUBSCRIPTION,
                20271231, 0, 385, false, true, true, "Subscription for one seat");
            licenses[1] = new LicenseDetails("24.0", "Standard", "K-1234", LicenseSource.USB_LOCAL,
                0, 0, 0, false, true, false, "USB key K-1234");
            licenses[2] = new LicenseDetails("24.0", "Professional", "", LicenseSource.CLM_FLOATING,
                20270630, 0, 201, false, true, true, "CLM floating");

            // selectedLicenseIdx 2 picks the CLM floating entry; if the selection stays there,
            // ExitCode maps CLM_FLOATING to eLOR_CLM.
            var block = Write(Set(new LicenseDlgData(), "skipDlg", skipDlg, "enableUSB", true, "enableCLM", true,
                "enableSOLO", true, "licenses", licenses, "licenseCount", 3, "activationData", solo,
                "selectedLicenseIdx", 2, "clmHost", "localhost", "servers", ""));
            Console.WriteLine($"ShowLicenseDlg returned {LicenseDlgEntry.ShowLicenseDlg(block)}");
            // Reads the block again, because the dialog writes its choice into the host's memory,
            // not into the managed copy.
            Console.WriteLine($"selectedLicenseIdx: {Marshal.PtrToStructure<LicenseDlgData>(block).selectedLicenseIdx}");
            if (skipDlg)
                return;

            // A fresh block reuses the same SOLO data and the subscription licence at index 0.
            block = Write(Set(new ActivateDlgData(), "activationData", solo, "license", licenses[0]));
            LicenseDlgEntry.ShowActivateDlg(block);
            Console.WriteLine($"licenseChanged: {Marshal.PtrToStructure<ActivateDlgData>(block).licenseChanged}");
        }

        // The product's structs are readonly to the dialog: the product sets their fields.
        static object Set(object data, params object[] fields)
        {
            // Fields come as name/value pairs; an odd count throws on fields[n + 1], and a
            // misspelled name makes GetField return null, so SetValue throws.
            for (int n = 0; n < fields.Length; n += 2)
                data.GetType().GetField((string)fields[n]).SetValue(data, fields[n + 1]);
            return data;
        }

        static IntPtr Write(object data)
        {
            // The block is sized by the marshalled layout, not the managed size, and
            // StructureToPtr fills it; false because the fresh memory holds nothing to free.
            var block = Marshal.AllocHGlobal(Marshal.SizeOf(data));
            Marshal.StructureToPtr(data, block, false);
            return block;
        }
    }
}
