/*
 * Test helpers that build licences and SOLO data with fixed values, write them into unmanaged
 * blocks and read blocks back.
 */
using System;
using System.Runtime.InteropServices;
using ProductIfaceDlg;

namespace ProductIfaceDlg.Tests
{
    // Makes the host's blocks as the host does: fields set, then copied into unmanaged memory.
    static class HostBlock
    {
        public static LicenseDetails License(LicenseSource source, string edition, bool functional = true, bool expired = false)
        {
            // Each licence expires on 20271231 with 30 days left, and its details are the edition
            // followed by " details".
            return new LicenseDetails("1.0", edition, "", source, 20271231, 0, 30, expired, functional, false, edition + " details");
        }

        public static SOLOData SOLO(int numAvailable, bool isCheckedOut = false)
        {
            // Every SOLO block reports 12 remaining days and, when checked out, 90 checkout
            // minutes; numAvailable is the number of free seats.
            return Set(new SOLOData(), "hasValidLicense", true, "accessible", true, "numAvailable", numAvailable,
                "isCheckedOut", isCheckedOut, "checkoutMinsRemaining", isCheckedOut ? 90 : 0, "daysRemaining", 12, "licenseCustomer", "Customer");
        }

        public static IntPtr LicenseDlg(int selected, SOLOData solo, params LicenseDetails[] licenses)
        {
            // Padded to CEXPR_MaxLicenses like the example host; CopyTo throws if more licences
            // are given than that.
            var all = new LicenseDetails[LicenseConstants.CEXPR_MaxLicenses];
            licenses.CopyTo(all, 0);
            return Write(Set(new LicenseDlgData(), "licenses", all, "licenseCount", licenses.Length,
                "selectedLicenseIdx", selected, "activationData", solo, "enableSOLO", true));
        }

        public static IntPtr ActivateDlg(SOLOData solo, LicenseDetails license)
        {
            return Write(Set(new ActivateDlgData(), "activationData", solo, "license", license));
        }

        public static T Read<T>(IntPtr block)
        {
            return Marshal.PtrToStructure<T>(block);
        }

        /// <summary>
        /// Boxing once matters for structs: setting fields on a fresh box each time would lose
        /// every change, while this box keeps them all and is unboxed at the end.
        /// </summary>
        public static T Set<T>(T data, params object[] fields)
        {
            object box = data;
            for (int n = 0; n < fields.Length; n += 2)
                typeof(T).GetField((string)fields[n]).SetValue(box, fields[n + 1]);
            return (T)box;
        }

        public static IntPtr Write(object data)
        {
            // The same allocation and copy that the example host uses.
            var block = Marshal.AllocHGlobal(Marshal.SizeOf(data));
            Marshal.StructureToPtr(data, block, false);
            return block;
        }
    }
}
