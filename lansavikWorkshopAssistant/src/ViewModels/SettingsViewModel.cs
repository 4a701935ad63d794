/*
 * Edits the app's stored settings. Nearly every property reads and writes Settings directly,
 * storing a value only on a real change and then raising PropertyChanged. A few setters reach
 * further: DeviceName pushes the name into the licensing client, saves it and starts a licence
 * check, and ScreenTimeout updates ScreenTimeoutManager. Enum settings are exposed as ints for
 * binding and cast back on write. One provisioning-barcode scan can fill SyncUrl, Username and
 * Password, and LicenseStatusText is rebuilt at construction and on each licence state change.
 */
using System;
using System.Text;

using Xamarin.Forms;

using lansavik.WorkshopAssistant.Enums;
using lansavik.WorkshopAssistant.Managers;
using lansavik.WorkshopAssistant.Models;
using lansavik.WorkshopAssistant.Views;

using Newtonsoft.Json;

namespace lansavik.WorkshopAssistant.ViewModels
{
    public class SettingsViewModel : BaseViewModel
    {
		public SettingsViewModel()
			: base()
		{
			this.ScanProvisioningBarcodeCommand = new Command(this.DoScanProvisioningBarcode);

			this.Licencing = new Command(this.DoLicencing);

			// Built once here; later changes come through OnLicenceStateUpdated.
			this.UpdateLicenceStateText();
		}

		public string DeviceName
		{
			get
			{
				return Settings.DeviceName;
			}
			set
			{
				if (!object.Equals(Settings.DeviceName, value))
				{
					// Order matters here. The setting is stored first, then the licensing client
					// gets the new name and saves it, and the check runs last so it uses the new
					// name.
					Settings.DeviceName = value;

					this.NotifyPropertyChanged("DeviceName");

					LicenceManager.Licensing.DeviceName = value;
					LicenceManager.Licensing.Save();

					// Not awaited, so the setter returns before the check finishes. Any failure
					// stays inside CheckLicence.
					this.CheckLicence();
				}
			}
		}

		public string SyncUrl
		{
			get
			{
				return Settings.SyncUrl;
			}
			set
			{
				if (!object.Equals(Settings.SyncUrl, value))
				{
					Settings.SyncUrl = value;

					this.NotifyPropertyChanged("SyncUrl");
				}
			}
		}

		public string Username
		{
			get
			{
				return Settings.Username;
			}
			set
			{
				if (!object.Equals(Settings.Username, value))
				{
					Settings.Username = value;

					this.NotifyPropertyChanged("Username");
				}
			}
		}

		public string Password
		{
			get
			{
				return Settings.Password;
			}
			set
			{
				if (!object.Equals(Settings.Password, value))
				{
					Settings.Password = value;

					this.NotifyPropertyChanged("Password");
				}
			}
		}

		public int ScreenTimeout
		{
			get
			{
				return Settings.ScreenTimeout;
			}
			set
			{
				if (!object.Equals(Settings.ScreenTimeout, value))
				{
					Settings.ScreenTimeout = value;

					this.NotifyPropertyChanged("ScreenTimeout");

					// The value is in seconds; for example, 300 gives a five-minute expiry.
					ScreenTimeoutManager.Expiry = TimeSpan.FromSeconds(value);
				}
			}
		}

		public int ScannerMode
		{
			get
			{
                return ((int)Settings.ScannerMode);
			}
			set
			{
                // Casting an int to an enum accepts any number, named or not, and the comparison
                // below uses the cast value.
                ScannerMode scmMode = (ScannerMode)value;

				// object.Equals compares the boxed enum values, so an unchanged mode is not stored
				// again or announced.
				if (!object.Equals(Settings.ScannerMode, scmMode))
				{
                    Settings.ScannerMode = scmMode;

					this.NotifyPropertyChanged("ScannerMode");
				}
			}
		}

        public string SettingsPassword
        {
            get
            {
                return(Settings.SettingsPassword);
            }
            set
            {
                if (!object.Equals(Settings.SettingsPassword, value))
                {
                    Settings.SettingsPassword = value;

                    this.NotifyPropertyChanged("SettingsPassword");
                }
            }
        }

		public bool MultiSelectMode
		{
			get
			{
				return (Settings.JobAssistant_MultiSelectMode);
			}
			set
			{
                if (!object.Equals(Settings.JobAssistant_MultiSelectMode, value))
                {
                    Settings.JobAssistant_MultiSelectMode = value;

                    this.NotifyPropertyChanged("MultiSelectMode");
                }
			}
		}

		public bool EnableCameraScannerProcess
		{
			get
			{
                return (Settings.JobAssistant_EnableCameraScannerProcess);
			}
			set
			{
                if (!object.Equals(Settings.JobAssistant_EnableCameraScannerProcess, value))
				{
                    Settings.JobAssistant_EnableCameraScannerProcess = value;

					this.NotifyPropertyChanged("EnableCameraScannerProcess");
				}
			}
		}

		public bool EnableCameraScannerItem
		{
			get
			{
                return (Settings.JobAssistant_EnableCameraScannerItem);
			}
			set
			{
                if (!object.Equals(Settings.JobAssistant_EnableCameraScannerItem, value))
				{
                    Settings.JobAssistant_EnableCameraScannerItem = value;

					this.NotifyPropertyChanged("EnableCameraScannerItem");
				}
			}
		}

		public int ProcessSortMethod
		{
			get
			{
                return((int)Settings.JobAssistant_ProcessSortMethod);
			}
			set
			{
                // Same cast-and-compare pattern as ScannerMode: any int becomes a
                // ProcessSortMethod, and only a different value is stored.
                ProcessSortMethod psmMethod = (ProcessSortMethod)value;

                if (!object.Equals(Settings.JobAssistant_ProcessSortMethod, psmMethod))
                {
                    Settings.JobAssistant_ProcessSortMethod = psmMethod;

                    this.NotifyPropertyChanged("ProcessSortMethod");
                }
			}
		}

		public bool FinishAssigned
		{
			get
			{
                return (Settings.JobAssistant_FinishAssigned);
			}
			set
			{
                if (!object.Equals(Settings.JobAssistant_FinishAssigned, value))
                {
                    Settings.JobAssistant_FinishAssigned = value;

                    this.NotifyPropertyChanged("FinishAssigned");
                }
			}
		}

		public string EmployeeFilter
		{
			get
			{
				return Settings.JobAssistant_EmployeeFilter;
			}
			set
			{
                if (!object.Equals(Settings.JobAssistant_EmployeeFilter, value))
                {
                    Settings.JobAssistant_EmployeeFilter = value;

                    this.NotifyPropertyChanged("EmployeeFilter");
                }
			}
		}

		public string ProcessCodeFilter
		{
			get
			{
				return Settings.JobAssistant_ProcessCodeFilter;
			}
			set
			{
                if (!object.Equals(Settings.JobAssistant_ProcessCodeFilter, value))
                {
                    Settings.JobAssistant_ProcessCodeFilter = value;

                    this.NotifyPropertyChanged("ProcessCodeFilter");
                }
			}
		}

		public bool EnableMultiScan
		{
			get
			{
                return (Settings.JobAssistant_EnableMultiScan);
			}
			set
			{
                if (!object.Equals(Settings.JobAssistant_EnableMultiScan, value))
				{
                    Settings.JobAssistant_EnableMultiScan = value;

					this.NotifyPropertyChanged("EnableMultiScan");
				}
			}
		}

		public bool AllowFinish
		{
			get
			{
                return (Settings.JobAssistant_AllowFinish);
			}
			set
			{
                if (!object.Equals(Settings.JobAssistant_AllowFinish, value))
                {
                    Settings.JobAssistant_AllowFinish = value;

                    this.NotifyPropertyChanged("AllowFinish");
                }
			}
		}

		/// <summary>
		/// Backing field for the status text, written only through UpdateLicenceStateText.
		/// </summary>
		private string m_strLicenseStatusText;

		public string LicenseStatusText
		{
			get
			{
				return m_strLicenseStatusText;
			}
			private set
			{
				if (!object.Equals(m_strLicenseStatusText, value))
				{
					m_strLicenseStatusText = value;

					this.NotifyPropertyChanged("LicenseStatusText");
				}
			}
		}

        public Command ScanProvisioningBarcodeCommand
        {
            get;
        }

		public Command Licencing
		{
			get;
		}

        /// <summary>
        /// Because this is async void, callers such as the DeviceName setter do not wait for it,
        /// and the check's result is discarded here.
        /// </summary>
        private async void CheckLicence()
        {
            try
            {
                await LicenceManager.Licensing.CheckLicenseAsync();
            }
            catch
            {
                //may be no connection available
            }
        }

		protected override void OnLicenceStateUpdated()
		{
			this.UpdateLicenceStateText();
		}

        private async void DoScanProvisioningBarcode()
        {
            try
            {
                String strProvisioningCode = await ScannerManager.ManualScan();

                if (strProvisioningCode != null)
                {
                    try
                    {
                        // The scanned text is Base64-decoded, passed through
                        // Security.DecryptBytes, read as UTF-8 text and parsed as JSON into a
                        // ProvisioningBarcode.
                        UTF8Encoding utUTF8NoBOM = new UTF8Encoding(false);

                        byte[] abytDecryptedBytes = Security.DecryptBytes(Convert.FromBase64String(strProvisioningCode));
                        ProvisioningBarcode pbCode = JsonConvert.DeserializeObject<ProvisioningBarcode>(utUTF8NoBOM.GetString(abytDecryptedBytes));


                        // Assigned through the properties, so each value is stored in Settings and
                        // announced to the view. An exception in any earlier step leaves all three
                        // unchanged.
                        this.SyncUrl = pbCode.SyncUrl;
                        this.Username = pbCode.Username;
                        this.Password = pbCode.Password;
                    }
                    catch
                    {
                    }
                    
                }
            }
            catch (Exception excError)
            {
                // Only errors from the scan itself reach this alert; decoding and parsing errors
                // end inside the inner block.
                await this.DisplayAlert("Error", $"There was an error trying to scan the provisioning barcode.\r\n\r\n{excError.Message}", "OK");
            }
        }

		private async void DoLicencing()
		{
			await this.PushPage<LicensingView>();
		}

		private void UpdateLicenceStateText()
		{
			// Statuses other than Valid, Trial and Expired leave the previous text in place.
			switch(LicenceManager.Licensing.LicenseState)
			{
				case Existco.Licensing.LicenseStatus.Valid:
					if (LicenceManager.Licensing.ExpiryUnlimited)
					{
						this.LicenseStatusText = $"License valid. Perpetual license.";
					}
					else
					{
						// .Date drops the time of day before the culture's long date pattern is
						// applied.
						this.LicenseStatusText = $"License valid. License expires {LicenceManager.Licensing.ExpiryUTC.ToLocalTime().Date.ToString("D")}.";
					}
					break;

				case Existco.Licensing.LicenseStatus.Trial:
					// Days left are rounded to the nearest whole number, with halves going to the
					// even number. For example, 2.6 days shows 3, 2.5 shows 2, and an expiry
					// already passed gives a negative count.
					this.LicenseStatusText = $"Trail mode. Trial ends in {Math.Round((LicenceManager.Licensing.ExpiryUTC - DateTime.UtcNow).TotalDays)} days.";
					break;

				case Existco.Licensing.LicenseStatus.Expired:
					this.LicenseStatusText = $"License expired. Please renew.";
					break;
			}
		}
    }
}
