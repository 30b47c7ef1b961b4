/*
 * Wraps an unmanaged license-dialog buffer: the constructor and RefreshLicenseData copy its
 * LicenseDlgData struct into m_data, rebuild the bound license lists, settle on a selected license
 * and raise change notifications. UpdateSelectedLicense, SetServers and SetCLMHost edit the
 * managed copy and write it back into the same buffer, so the pointer must stay valid for this
 * object's lifetime. SOLO lookups scan the struct's license array by source and fall back to a
 * fixed placeholder license when no entry fits.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.InteropServices;
using GarreTro;

namespace ProductIfaceDlg
{
	public class LicenseData : ObservableObject, ILicenseData
	{
		// Used when SOLO-none is selected, blank from license manager, or none is present
		private LicenseDetails m_emptySOLOLicense;
		private IntPtr m_buffer;
		private LicenseDlgData m_data;

		[DllImport("ProductLevels.dll", EntryPoint = "UpdateLicenceInfo", CallingConvention = CallingConvention.StdCall)]
		public static extern bool UpdateLicenceInfo(IntPtr licenseClassHandle);

		public ObservableCollection<LicenseInfo> Licenses { get; } = new ObservableCollection<LicenseInfo>();
		public ObservableCollection<LicenseInfo> LicensesUSB { get; } = new ObservableCollection<LicenseInfo>();
		public ObservableCollection<LicenseInfo> LicensesCLM { get; } = new ObservableCollection<LicenseInfo>();

		public LicenseData(IntPtr buffer)
		{
			// Placeholder returned when the selected license is non-functional or expired, and
			// when GetSOLOLicense finds no SOLO-type entry.
			m_emptySOLOLicense = new LicenseDetails("", "", "", LicenseSource.SOLO_NONE,
				0, 0, 0, false, true, true, "---");

			m_buffer = buffer;
			ImportData();
		}

		public void RefreshLicenseData(bool reaquire)
		{
			// The handle comes from the current managed copy, and ImportData then re-reads the
			// whole buffer.
			if (reaquire)
				UpdateLicenceInfo(Data.licenseHandle);

			ImportData();
		}

		private void ImportData()
		{
			IsUSBLocal = false;

			Licenses.Clear();
			LicensesUSB.Clear();
			LicensesCLM.Clear();

			m_data = Marshal.PtrToStructure<LicenseDlgData>(m_buffer);

			bool selectionMade = false;

			// Bounded by both the reported count and the marshalled array length, so a count
			// larger than the array cannot index past it.
			for (int n = 0; n < Data.licenseCount && n < Data.licenses.Length; n++)
			{
				var licObj = new LicenseInfo(Data.licenses[n], n);

				// The stored selection is kept only if that license is enabled; otherwise the loop
				// below picks the first enabled one, e.g. stored index 2 disabled, 0 disabled, 1
				// enabled selects 1.
				if (n == Data.selectedLicenseIdx && licObj.Enabled)
				{
					licObj.Selected = true;
					selectionMade = true;
				}

				Licenses.Add(licObj);

				// Every license lands in Licenses and at most one of the USB or CLM lists; other
				// sources appear only in Licenses.
				if (licObj.Source == LicenseSource.USB_LOCAL || licObj.Source == LicenseSource.USB_NETWORK)
				{
					LicensesUSB.Add(licObj);

					if (licObj.Source == LicenseSource.USB_LOCAL)
						IsUSBLocal = true;
				}
				else if (licObj.Source == LicenseSource.CLM_FLOATING ||
					licObj.Source == LicenseSource.CLM_NODELOCKED)
				{
					LicensesCLM.Add(licObj);
				}
			}

			if (!selectionMade)
			{
				foreach (var licObj in Licenses)
				{
					if (licObj.Enabled)
					{
						licObj.Selected = true;
						selectionMade = true;
						// Only the managed copy records this fallback; the buffer is not written
						// here.
						m_data.selectedLicenseIdx = licObj.LicenseIdx;

						break;
					}
				}
			}

			SD = Data.activationData;

			// Raised only after all collections are rebuilt, so bound views see a consistent
			// state.
			RaisePropertyChangedEvent("Data");
			RaisePropertyChangedEvent("SD");
			RaisePropertyChangedEvent("Licenses");
			RaisePropertyChangedEvent("LicensesUSB");
			RaisePropertyChangedEvent("LicensesCLM");
			RaisePropertyChangedEvent("IsUSBLocal");
			RaisePropertyChangedEvent("HasCLMLicenses");
		}

		public LicenseDlgData Data
		{
			get
			{
				return m_data;
			}
		}
		public SOLOData SD { get; set; }
		public IntPtr ParentWnd
		{
			get
			{
				return Data.parentWnd;
			}
		}
		public bool IsUSBLocal { get; private set; }
		public bool IsCLMLocal { get; private set; }
		public bool HasCLMLicenses
		{
			get
			{
				return LicensesCLM.Count > 0;
			}
		}

		public LicenseDetails GetSelectedLicense(bool onSOLOPage)
		{
			return GetSelectedLicense(onSOLOPage, out _);
		}

		public LicenseDetails GetSelectedLicense(bool onSOLOPage, out int index)
		{
			index = m_data.selectedLicenseIdx;

			// Any out-of-range index, including -1 set by UpdateSelectedLicense, falls back to the
			// first entry and reports index 0.
			if (m_data.selectedLicenseIdx >= 0 && m_data.selectedLicenseIdx < m_data.licenseCount)
			{
				var license = m_data.licenses[m_data.selectedLicenseIdx];

				// The out index still names the selected entry even though the placeholder is
				// returned.
				if (!license.isFunctional || license.isExpired)
					return m_emptySOLOLicense;

				if (onSOLOPage)
					SelectSOLOLicense(ref index, ref license);

				return license;
			}
			else
			{
				index = 0;
				return m_data.licenses[index];
			}
		}

		// Use trust activation over USB license regardless of order
		private void SelectSOLOLicense(ref int index, ref LicenseDetails license)
		{
			if (!IsSOLO(license))
			{
				// Takes the first SOLO entry in array order, e.g. SOLO entries at 1 and 3 yield 1.
				for (int n = 0; n < m_data.licenseCount; n++)
				{
					if (IsSOLO(m_data.licenses[n]))
					{
						license = m_data.licenses[n];
						index = n;
						break;
					}
				}
			}
		}

		public bool IsSOLO(LicenseDetails license)
		{
			// Unknown sources are treated as SOLO too.
			return license.source == LicenseSource.SOLO_NONE ||
				license.source == LicenseSource.Unknown ||
				license.source == LicenseSource.SOLO_DEMO ||
				license.source == LicenseSource.SOLO_PERPETUAL ||
				license.source == LicenseSource.SOLO_FLOATINGPERPETUAL ||
				license.source == LicenseSource.SOLO_STANDALONE ||
				license.source == LicenseSource.SOLO_SUBSCRIPTION ||
				license.source == LicenseSource.SOLO_FLOATINGSUBSCRIPTION;
		}

		public void SelectSOLO()
		{
			var cur = m_data.selectedLicenseIdx;
			if (cur >= 0 && cur < m_data.licenseCount)
			{
				var license = m_data.licenses[cur];

				if (!IsSOLO(license))
				{
					// With no SOLO entry the index is -1, which clears every selection.
					GetSOLOLicense(out license, out var index);
					UpdateSelectedLicense(index);
				}
			}
		}

		public void GetSOLOLicense(out LicenseDetails license)
		{
			GetSOLOLicense(out license, out _);
		}

		private void GetSOLOLicense(out LicenseDetails license, out int index)
		{
			license = m_emptySOLOLicense;
			index = -1;

			// With no break, the last SOLO entry wins, e.g. SOLO entries at 1 and 3 yield 3,
			// unlike SelectSOLOLicense.
			for (int n = 0; n < m_data.licenseCount; n++)
			{
				if (IsSOLO(m_data.licenses[n]))
				{
					license = m_data.licenses[n];
					index = n;
				}
			}
		}

		public void UpdateSelectedLicense(int licenseIdx)
		{
			// Indices at or past the count become -1 so no license stays selected; negative values
			// pass through unchanged.
			if (licenseIdx >= m_data.licenseCount)
				licenseIdx = -1;

			foreach (var lic in Licenses)
			{
				lic.Selected = lic.LicenseIdx == licenseIdx;
			}

			m_data.selectedLicenseIdx = licenseIdx;
			Marshal.StructureToPtr(m_data, m_buffer, false);
		}

		public void SetServers(string value)
		{
			// Truncated to the struct field's maximum length before being written back to the
			// buffer.
			if (value.Length > LicenseConstants.CEXPR_MaxServersLen)
				value = value.Substring(0, LicenseConstants.CEXPR_MaxServersLen);

			m_data.servers = value;
			Marshal.StructureToPtr(m_data, m_buffer, false);
		}

		public void SetCLMHost(string value)
		{
			if (value.Length > LicenseConstants.CEXPR_MaxCLMHostLen)
				value = value.Substring(0, LicenseConstants.CEXPR_MaxCLMHostLen);

			m_data.clmHost = value;
			Marshal.StructureToPtr(m_data, m_buffer, false);
		}

		public int SelectedLicenseIdx
		{
			get
			{
				return m_data.selectedLicenseIdx;
			}
			set
			{
				// Only the managed copy changes; the buffer is updated at the next write-back by
				// another method.
				m_data.selectedLicenseIdx = value;
			}
		}
		public int DaysRemaining
		{
			get
			{
				return SD.daysRemaining;
			}
		}
		public bool IsExpired
		{
			get
			{
				return SD.expired;
			}
		}
		public string SelectedEditionName(bool onSOLOPage)
		{
			return GetSelectedLicense(onSOLOPage).edition;
		}
		string ILicenseData.SelectedSourceName(bool onSOLOPage)
		{
			var license = GetSelectedLicense(onSOLOPage);

			// Adjust the source name for floating licenses
			// with none currently available.
			if ((license.source == LicenseSource.SOLO_FLOATINGPERPETUAL ||
				license.source == LicenseSource.SOLO_FLOATINGSUBSCRIPTION) &&
				SD.numAvailable == 0 && (!SD.isCheckedOut || SD.checkoutMinsRemaining <= 0))
			{
				return LicenseInfo.GetSourceName(LicenseSource.SOLO_EXPIRED);
			}

			return LicenseInfo.GetSourceName(license.source);
		}
		LicenseSource ILicenseData.SelectedSource(bool onSOLOPage)
		{
			return GetSelectedLicense(onSOLOPage).source;
		}
	}
}
