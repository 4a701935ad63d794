/*
 * Guards the settings screen with a password. Enter compares the typed text with
 * Settings.SettingsPassword and, on a match, replaces this page with SettingsView. Otherwise it
 * waits two seconds, clears the field and sends a ShakeScreen message. ScreenEnabled is off during
 * each attempt and drives EnterCommand's CanExecute, so another attempt cannot start from the UI
 * while one runs.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Forms;

using lansavik.WorkshopAssistant.Views;
using lansavik.WorkshopAssistant.Enums;

namespace lansavik.WorkshopAssistant.ViewModels
{
    public class SettingsPasswordViewModel : BaseViewModel
    {
        private string m_strPassword;
        private bool m_blnScreenEnabled = true;

        public SettingsPasswordViewModel()
            :base()
        {
            this.EnterCommand = new Command(this.DoEnter, () => { return (m_blnScreenEnabled); });
        }

        public string Password
        {
            get
            {
                return (m_strPassword);
            }
            set
            {
                if (!object.Equals(m_strPassword, value))
                {
                    m_strPassword = value;

                    this.NotifyPropertyChanged("Password");
                }
            }
        }

        public bool ScreenEnabled
        {
            get
            {
                return (m_blnScreenEnabled);
            }
            set
            {
                if (!object.Equals(m_blnScreenEnabled, value))
                {
                    m_blnScreenEnabled = value;

                    this.NotifyPropertyChanged("ScreenEnabled");
                    this.EnterCommand.ChangeCanExecute();
                }
            }
        }

        public Command EnterCommand
        {
            get;
        }

        private async void DoEnter()
        {
            try
            {
                this.ScreenEnabled = false;

                // object.Equals gives an exact, case-sensitive string match; two nulls also match.
                if (object.Equals(this.Password, Settings.SettingsPassword))
                {
					await this.ReplacePage<SettingsView>();

                    return;
                }

                // The delay runs while the screen is disabled, holding off the next try for two
                // seconds.
                await Task.Delay(2000);

                this.Password = string.Empty;

                // Subscribers to "ShakeScreen" from this type react to the failed attempt.
                MessagingCenter.Send<SettingsPasswordViewModel>(this, "ShakeScreen");
            }
            catch
            {
            }
            finally
            {
                // Also runs on the success path, after ReplacePage returns.
                this.ScreenEnabled = true;
            }
        }
    }
}
