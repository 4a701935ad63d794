/*
 * Backs the home menu. Each feature command opens its page and is enabled only when sync is
 * configured and LicenceManager grants that feature. SyncConfigured is the shared gate: its setter
 * and OnLicenceStateUpdated both re-announce the five CanSelect properties and refresh the
 * matching commands, so bindings follow either kind of change. The flag is read from
 * WebService.Configured at construction and again on each OnAppearing. Licensing and settings are
 * always available, SyncNow asks SyncManager for a full sync, and SyncStatus mirrors status text
 * from the base class.
 */
using System;

using Xamarin.Forms;

using lansavik.WorkshopAssistant.Controls;
using lansavik.WorkshopAssistant.Database;
using lansavik.WorkshopAssistant.Enums;
using lansavik.WorkshopAssistant.Server;
using lansavik.WorkshopAssistant.Managers;
using lansavik.WorkshopAssistant.Models;
using lansavik.WorkshopAssistant.Views;
using lansavik.WorkshopAssistant.Views.DocumentViewer;
using lansavik.WorkshopAssistant.Views.JobAssistant;
using lansavik.WorkshopAssistant.Views.ProductionPhotos;
using lansavik.WorkshopAssistant.Views.Delivery;
using lansavik.WorkshopAssistant.Views.Loading;

namespace lansavik.WorkshopAssistant.ViewModels
{
    public class MainViewModel : BaseViewModel
    {
        /// <summary>
        /// Shown until the first status text arrives through OnSyncStatusUpdated.
        /// </summary>
        private string m_strSyncStatus = "Sync status: Idle";

        private bool m_blnSyncConfigured = false;

        public MainViewModel()
            : base()
        {
			this.SelectDocumentViewer = new Command(this.DoSelectDocumentViewer, () => 
			{ 
				return (this.CanSelectDocumentViewer); 
			});

			this.SelectJobAssistant = new Command(this.DoSelectJobAssistant, () => 
			{ 
				return (this.CanSelectJobAssistant); 
			});
            
			this.SelectTransfer = new Command(this.DoSelectTransfer, () => 
			{ 
				return (this.CanSelectTransfer); 
			});

			this.SelectProductionPhotos = new Command(this.DoSelectProductionPhotos, () =>
			{
				return (this.CanSelectProductionPhotos);
			});

			this.SelectLoading = new Command(this.DoSelectLoading, () =>
			{
				return (this.CanSelectLoading);
			});

			// Runs once the five menu commands exist, so their CanExecute is refreshed at once.
			// The ?. guards inside it cover commands that are not yet built.
			this.OnLicenceStateUpdated();

			this.Licensing = new Command(this.DoLicensing);

            this.SettingsCommand = new Command(this.DoSettings);

            this.SyncNow = new Command(this.DoSyncNow, () =>
            {
                return (this.SyncConfigured);
            });

            // Set last because the setter touches SyncNow, which exists only from the line above.
            // The field starts false, so a true value here fires all the notifications, while
            // false changes nothing.
            this.SyncConfigured = WebService.Configured;
        }

        public Capabilities Capabilities
        {
            get
            {
                return (SyncManager.Capabilities);
            }
        }

        public bool SyncConfigured
        {
            get
            {
                return (m_blnSyncConfigured);
            }
            private set
            {
                // Every CanSelect value depends on this flag, so each change re-raises them all.
                // The ?. calls skip any command not yet created.
                if (this.SetValue(ref m_blnSyncConfigured, value))
                {
                    this.NotifyPropertyChanged("CanSelectDocumentViewer");
                    this.SelectDocumentViewer?.ChangeCanExecute();

                    this.NotifyPropertyChanged("CanSelectJobAssistant");
                    this.SelectJobAssistant?.ChangeCanExecute();

                    this.NotifyPropertyChanged("CanSelectTransfer");
                    this.SelectTransfer?.ChangeCanExecute();

                    this.NotifyPropertyChanged("CanSelectProductionPhotos");
                    this.SelectProductionPhotos?.ChangeCanExecute();

					this.NotifyPropertyChanged("CanSelectLoading");
					this.SelectLoading?.ChangeCanExecute();

                    this.SyncNow?.ChangeCanExecute();
                }
            }
        }

        public bool CanSelectDocumentViewer
        {
            get
            {
                // Example: sync is configured but the drawing-viewer licence flag is false, so
                // this returns false and the command is disabled.
                return (this.SyncConfigured && LicenceManager.LicenseDrawingViewer);
            }
        }

        public bool CanSelectJobAssistant
        {
            get
            {
                return (this.SyncConfigured && LicenceManager.LicenseJobAssistant);
            }
        }

        public bool CanSelectTransfer
        {
            get
            {
                return(this.SyncConfigured && LicenceManager.LicenseTransfers);
            }
        }

        public bool CanSelectProductionPhotos
        {
            get
            {
                return (this.SyncConfigured && LicenceManager.LicenseProductionPhotos);
            }
        }

		public bool CanSelectLoading
		{
			get
			{
				return (this.SyncConfigured && LicenceManager.LicenseLoading);
			}
		}

        public string SyncStatus
        {
            get
            {
                return (m_strSyncStatus);
            }
            private set
            {
                this.SetValue(ref m_strSyncStatus, value);
            }
        }

        public Command SelectDocumentViewer
        {
            get;
        }

        public Command SelectJobAssistant
        {
            get;
        }

        public Command SelectTransfer
        {
            get;
        }

        public Command SelectProductionPhotos
        {
            get;
        }

		public Command SelectLoading
		{
			get;
		}

		public Command Licensing
		{
			get;
		}

        public Command SettingsCommand
        {
            get;
        }

        public Command SyncNow
        {
            get;
        }

        /// <summary>
        /// Re-read on every appearance, so a change in WebService.Configured made while another
        /// page was shown takes effect on return.
        /// </summary>
        public override void OnAppearing()
        {
            this.SyncConfigured = WebService.Configured;
        }

        private async void DoSelectDocumentViewer()
        {
            await this.PushPage<DocumentSearchView>();
        }

        private async void DoSelectJobAssistant()
        {
            await this.PushPage<EmployeeListView>();
        }
        
        private async void DoSelectTransfer()
        {
            await this.PushPage<DeliveryListView>();
        }

        private async void DoSelectProductionPhotos()
        {
            await this.PushPage<ProductionPhotosItemSearchView>();
        }

		private async void DoSelectLoading()
		{
			await this.PushPage<LoadingListView>();
		}

		private async void DoLicensing()
		{
			await this.PushPage<LicensingView>();
		}

        private async void DoSettings()
        {
            // A null or empty password opens settings directly; otherwise the password page is
            // pushed first.
            if (string.IsNullOrEmpty(Settings.SettingsPassword))
            {
                await this.PushPage<SettingsView>();
            }
            else
            {
                await this.PushPage<SettingsPasswordView>();
            }
        }

        /// <summary>
        /// Nothing is awaited here. SyncStatus is updated through OnSyncStatusUpdated, not by this
        /// call.
        /// </summary>
        private void DoSyncNow()
        {
            SyncManager.TriggerSync(SyncManager.SyncComponents.All);
        }

        protected override void OnSyncStatusUpdated(SyncManager.SyncState ssState, string strSyncStatus)
        {
            // The state argument is not used; only the text is shown. For example, "Idle" becomes
            // "Sync status: Idle".
            this.SyncStatus = $"Sync status: {strSyncStatus}";
        }

        /// <summary>
        /// Does the same refresh as the SyncConfigured setter, because licence flags are the other
        /// half of every CanSelect value. SyncNow is left alone because it depends only on
        /// SyncConfigured.
        /// </summary>
        protected override void OnLicenceStateUpdated()
        {
			this.NotifyPropertyChanged("CanSelectDocumentViewer");
			this.SelectDocumentViewer?.ChangeCanExecute();

			this.NotifyPropertyChanged("CanSelectJobAssistant");
			this.SelectJobAssistant?.ChangeCanExecute();

			this.NotifyPropertyChanged("CanSelectTransfer");
			this.SelectTransfer?.ChangeCanExecute();

			this.NotifyPropertyChanged("CanSelectProductionPhotos");
			this.SelectProductionPhotos?.ChangeCanExecute();

			this.NotifyPropertyChanged("CanSelectLoading");
			this.SelectLoading?.ChangeCanExecute();
        }
    }
}
