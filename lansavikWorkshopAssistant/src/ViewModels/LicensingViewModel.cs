/*
 * Drives the licence screen. It shows the current licence state and lets the user scan, type,
 * apply, remove or check a licence key through LicenceManager.Licensing. Each of the four actions
 * sets IsBusy for its whole run. The IsBusy setter re-evaluates every command's CanExecute, so no
 * second action can start from the UI while one is still awaiting the licensing call. Results go
 * to ProgressText as readable text mapped from ResultStatus, and errors also raise an alert.
 * LicenceStatus is rebuilt at construction and whenever the base class reports a licence state
 * change.
 */
using System;
using System.Text.RegularExpressions;

using Xamarin.Forms;

using Existco.Licensing;

using lansavik.WorkshopAssistant.Managers;

namespace lansavik.WorkshopAssistant.ViewModels
{
	public class LicensingViewModel: BaseViewModel
	{
		/// <summary>
		/// Backing field for IsBusy; it starts false, so every command is runnable when the screen
		/// opens.
		/// </summary>
		private bool m_blnIsBusy = false;
		private string m_strLicenceKey = string.Empty;
		private string m_strLicenceStatus = string.Empty;
		private string m_strProgressText = string.Empty;

		public LicensingViewModel()
			: base()
		{
			this.ScanLicenceCommand = new Command(this.DoScanLicence, () => { return !this.IsBusy; });
			// Apply also needs the typed key to match the five-groups-of-five-digits format, so it
			// stays disabled until LicenceKey is well formed.
			this.ApplyLicenceCommand = new Command(this.DoApplyLicence, () => { return (!this.IsBusy && this.ValidateLicenceFormat(m_strLicenceKey)); });
			this.RemoveLicenceCommand = new Command(this.DoRemoveLicence, () => { return !this.IsBusy; });
			this.CheckLicenceCommand = new Command(this.DoCheckLicence, () => { return !this.IsBusy; });

			// Filled once here; later changes arrive through OnLicenceStateUpdated.
			this.UpdateLicenceStateDisplay();
		}

		public string LicenceKey
		{
			get
			{
				return m_strLicenceKey;
			}
			set
			{
				// Apply is re-checked only when SetValue reports a change, since its CanExecute
				// depends on the key's format.
				if (this.SetValue(ref m_strLicenceKey, value))
				{
					this.ApplyLicenceCommand.ChangeCanExecute();
				}
			}
		}

		public string LicenceStatus
		{
			get
			{
				return m_strLicenceStatus;
			}
			private set
			{
				this.SetValue(ref m_strLicenceStatus, value);
			}
		}

		public string ProgressText
		{
			get
			{
				return m_strProgressText;
			}
			private set
			{
				this.SetValue(ref m_strProgressText, value);
			}
		}

		public bool IsBusy
		{
			get
			{
				return m_blnIsBusy;
			}
			set
			{
				// When the flag flips, all four commands re-read CanExecute. IsNotBusy is
				// announced by name because it has no setter of its own to raise the event.
				if (this.SetValue(ref m_blnIsBusy, value))
				{
					this.ScanLicenceCommand.ChangeCanExecute();
					this.ApplyLicenceCommand.ChangeCanExecute();
					this.RemoveLicenceCommand.ChangeCanExecute();
					this.CheckLicenceCommand.ChangeCanExecute();

					this.NotifyPropertyChanged("IsNotBusy");
				}
			}
		}

		public bool IsNotBusy
		{
			get
			{
				return !m_blnIsBusy;
			}
		}

		public Command ScanLicenceCommand
		{
			get;
		}

		public Command ApplyLicenceCommand
		{
			get;
		}

		public Command RemoveLicenceCommand
		{
			get;
		}

		public Command CheckLicenceCommand
		{
			get;
		}

		protected override void OnLicenceStateUpdated()
		{
			this.UpdateLicenceStateDisplay();
		}

		private async void DoScanLicence()
		{
			try
			{
				this.IsBusy = true;
				this.ProgressText = "Scanning licence...";

				String strLicenceKey = await  ScannerManager.ManualScan();

				// A null scan result skips all the work, and only the finally block runs to clear
				// IsBusy.
				if (strLicenceKey != null)
				{
					if (this.ValidateLicenceFormat(strLicenceKey))
					{
						this.ProgressText = "Applying license...";

						// The nested try gives an activation failure its own "Could not verify"
						// alert instead of the outer scan-error message.
						try

						{
							ResultStatus rsStatus = await LicenceManager.Licensing.ActivateLicenseAsync(strLicenceKey);

							// The scanned key is copied into LicenceKey only after activation
							// returns without throwing, whatever status it reports. The copy also
							// re-evaluates Apply.
							this.LicenceKey = strLicenceKey;

							this.ProgressText = $"Licensing result: {this.GetResultStatusText(rsStatus)}";
						}
						catch (Exception excError)
						{
							this.ProgressText = excError.Message;

							await this.DisplayAlert("Error", $"Could not verify licence.\r\n\r\n{excError.Message}", "OK");
						}
					}
					else
					{
						this.ProgressText = "Invalid licence barcode";

						await this.DisplayAlert("Error", "This barcode does not appear to be a licence key barcode.", "OK");
					}
				}
			}
			catch (Exception excError)
			{
				this.ProgressText = excError.Message;

				await this.DisplayAlert("Error", $"There was an error trying to scan a licence barcode.\r\n\r\n{excError.Message}", "OK");
			}
			finally
			{
				this.IsBusy = false;
			}
		}

		private async void DoApplyLicence()
		{
			try
			{
				this.IsBusy = true;
				this.ProgressText = "Applying license...";

				// The format is checked again at run time. If it fails, nothing is activated and
				// ProgressText stays at "Applying license...".
				if (this.ValidateLicenceFormat(m_strLicenceKey))
				{
					ResultStatus rsStatus = await LicenceManager.Licensing.ActivateLicenseAsync(m_strLicenceKey);

					this.ProgressText = $"Licensing result: {this.GetResultStatusText(rsStatus)}";
				}
			}
			catch (Exception excError)
			{
				this.ProgressText = excError.Message;

				await this.DisplayAlert("Error", $"Could not verify licence.\r\n\r\n{excError.Message}", "OK");
			}
			finally
			{
				this.IsBusy = false;
			}
		}

		private async void DoRemoveLicence()
		{
			try
			{
				this.IsBusy = true;
				this.ProgressText = "Removing license...";

				await LicenceManager.Licensing.DeleteLicenseAsync();

				// Clearing the key also disables Apply, because an empty string fails the format
				// check.
				this.LicenceKey = string.Empty;
				this.ProgressText = "Licence removed.";
			}
			catch (Exception excError)
			{
				this.ProgressText = excError.Message;

				await this.DisplayAlert("Error", $"Could not remove licence.\r\n\r\n{excError.Message}", "OK");
			}
			finally
			{
				this.IsBusy = false;
			}
		}

		private async void DoCheckLicence()
		{
			try
			{
				this.IsBusy = true;
				this.ProgressText = "Checking licence...";

				ResultStatus rsStatus = await LicenceManager.Licensing.CheckLicenseAsync();

				// Check results use their own text table, in which CodeOKDelete reads as a missing
				// seat rather than a released one.
				this.ProgressText = $"Licence check result: {this.GetResultStatusTextCheck(rsStatus)}";
			}
			catch (Exception excError)
			{
				this.ProgressText = excError.Message;

				await this.DisplayAlert("Error", $"Could not check licence.\r\n\r\n{excError.Message}", "OK");
			}
			finally
			{
				this.IsBusy = false;
			}
		}

		private bool ValidateLicenceFormat(string strLicenceKey)
		{
			// The pattern is anchored at both ends and needs exactly five groups of five digits
			// joined by hyphens. For example, 12345-67890-12345-67890-12345 passes, and the same
			// key with a trailing space fails.
			return(Regex.IsMatch(strLicenceKey, "^[0-9]{5}-[0-9]{5}-[0-9]{5}-[0-9]{5}-[0-9]{5}$"));
		}

		private void UpdateLicenceStateDisplay()
		{
			// States other than Trial, Expired and Valid leave LicenceStatus as it was. Dates are
			// converted from UTC to local time and then formatted with the culture's long date
			// pattern "D".
			switch (LicenceManager.Licensing.LicenseState)
			{
				case(LicenseStatus.Trial):
					this.LicenceStatus = $"Trial, expires {LicenceManager.Licensing.ExpiryUTC.ToLocalTime().ToString("D")}";
					break;

				case(LicenseStatus.Expired):
					this.LicenceStatus = "Expired";
					break;

				case(LicenseStatus.Valid):
					// ExpiryUnlimited is checked first, so no expiry date is shown for an
					// unlimited licence.
					if (LicenceManager.Licensing.ExpiryUnlimited)
					{
						this.LicenceStatus = "Valid, unlimited";
					}
					else
					{
						this.LicenceStatus = $"Valid, expires {LicenceManager.Licensing.ExpiryUTC.ToLocalTime().ToString("D")}";
					}
					break;
			}
		}

		/// <summary>
		/// Maps activation results to text; any status not listed becomes "Unknown".
		/// </summary>
		private string GetResultStatusText(ResultStatus rsStatus)
		{
			switch (rsStatus)
			{
				case ResultStatus.InvalidSeriesError:
					return "Invalid licence key";

				case ResultStatus.CodeOK:
					return "Success";

				case ResultStatus.NoSeatsError:
					return "No more seats available";

				case ResultStatus.UnknownError:
					return "Invalid licensing request";

				case ResultStatus.CodeOKDelete:
					return "Seat released successfully or seat does not exist";

				case ResultStatus.LicenseExpired:
					return "Licence is expired";

				default:
					return "Unknown";
			}
		}

		private string GetResultStatusTextCheck(ResultStatus rsStatus)
		{
			switch (rsStatus)
			{
				case ResultStatus.InvalidSeriesError:
					return "Invalid licence key";

				case ResultStatus.CodeOK:
					return "Success";

				case ResultStatus.NoSeatsError:
					return "No more seats available";

				case ResultStatus.UnknownError:
					return "Invalid licensing request";

				case ResultStatus.CodeOKDelete:
					return "Seat does not exist/device licence invalid";

				case ResultStatus.LicenseExpired:
					return "Licence is expired";

				default:
					return "Unknown";
			}
		}
	}
}
