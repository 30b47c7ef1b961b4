/*
 * Wraps one host LicenseDetails, together with its position in the host's licenses array, as a row
 * for the licence lists. Its getters only read the wrapped licence. Selected is the only changing
 * state, and it raises PropertyChanged so the list shows the current choice.
 */
using GarreTro;
using ProductIfaceDlg.Properties;

namespace ProductIfaceDlg
{
	public class LicenseInfo : ObservableObject
	{
		private LicenseDetails m_license;
		private bool m_selected;

		public LicenseInfo(LicenseDetails license, int licenseIdx)
		{
			m_license = license;
			// The index into the host's licenses array, kept so that a chosen row can be mapped
			// back to the host's entry.
			LicenseIdx = licenseIdx;
		}

		public int LicenseIdx { get; }
		public LicenseSource Source
		{
			get
			{
				return m_license.source;
			}
		}
		public string Edition
		{
			get
			{
				return m_license.edition;
			}
		}
		public string Version
		{
			get
			{
				return m_license.version;
			}
		}
		public string Expiration
		{
			get
			{
				// The custom format reads yyyymmdd as digits, so 20271231 shows as "2027-12-31"; 0
				// means no date and shows empty.
				return m_license.expirationYyyymmdd == 0 ? "" : m_license.expirationYyyymmdd.ToString("0000-00-00");
			}
		}
		public string SourceName
		{
			get
			{
				return GetSourceName(Source);
			}
		}
		// The license can run: functional and not expired.
		public bool Enabled
		{
			get
			{
				// For example, an expired or a non-functional licence is disabled even when its
				// source is known.
				return m_license.isFunctional && !m_license.isExpired;
			}
		}
		public bool Selected
		{
			get
			{
				return m_selected;
			}
			set
			{
				// Raises PropertyChanged only when the value differs.
				SetValue(value, ref m_selected);
			}
		}

		public static string GetSourceName(LicenseSource source)
		{
			// Texts come from the resources; sources not listed here, such as SOLO_NONE, give an
			// empty name.
			switch (source)
			{
				case LicenseSource.SOLO_EXPIRED: return Resources.LicenseSource_SOLO_Expired;
				case LicenseSource.SOLO_DEMO: return Resources.LicenseSource_SOLO_Demo;
				case LicenseSource.SOLO_PERPETUAL: return Resources.LicenseSource_SOLO_Perpetual;
				case LicenseSource.SOLO_SUBSCRIPTION: return Resources.LicenseSource_SOLO_Subscription;
				case LicenseSource.SOLO_STANDALONE: return Resources.LicenseSource_SOLO_Standalone;
				case LicenseSource.SOLO_FLOATINGPERPETUAL: return Resources.LicenseSource_SOLO_Floating_Perpetual;
				case LicenseSource.SOLO_FLOATINGSUBSCRIPTION: return Resources.LicenseSource_SOLO_Floating_Subscription;
				case LicenseSource.USB_LOCAL: return Resources.LicenseSource_USB_Local;
				case LicenseSource.USB_NETWORK: return Resources.LicenseSource_USB_Networked;
				case LicenseSource.CLM_FLOATING: return Resources.LicenseSource_CLM_Floating;
				case LicenseSource.CLM_NODELOCKED: return Resources.LicenseSource_CLM_Node_Locked;
				default: return "";
			}
		}
	}
}
