/*
 * Copies the host's ActivateDlgData block into a managed struct for the activation dialog and
 * answers ILicenseData from it. The only value written back is licenseChanged.
 */
using System;
using System.Runtime.InteropServices;

namespace ProductIfaceDlg
{
	public class ActivateData : ILicenseData
	{
		private IntPtr m_buffer;
		private ActivateDlgData m_data;

		public ActivateData(IntPtr buffer)
		{
			m_buffer = buffer;
			ImportData();
		}

		/// <summary>
		/// The reaquire flag is ignored: a refresh only copies the block again.
		/// </summary>
		public void RefreshLicenseData(bool reaquire)
		{
			ImportData();
		}

		private void ImportData()
		{
			m_data = Marshal.PtrToStructure<ActivateDlgData>(m_buffer);
			// SD must be set after m_data, since it comes from the freshly copied struct.
			SD = Data.activationData;
		}

		// Tells the host that the license changed.
		public void UpdateLicenseChanged(bool changed)
		{
			m_data.licenseChanged = changed;
			// The whole struct is written back, so every other field in the block gets the values
			// of the last import.
			Marshal.StructureToPtr(m_data, m_buffer, false);
		}

		public ActivateDlgData Data
		{
			get
			{
				return m_data;
			}
		}
		public SOLOData SD { get; set; }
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
		/// <summary>
		/// There is one licence here, so onSOLOPage makes no difference in these three methods.
		/// </summary>
		public string SelectedEditionName(bool onSOLOPage)
		{
			return Data.license.edition;
		}
		public string SelectedSourceName(bool onSOLOPage)
		{
			return LicenseInfo.GetSourceName(Data.license.source);
		}
		public LicenseSource SelectedSource(bool onSOLOPage)
		{
			return Data.license.source;
		}
	}
}
