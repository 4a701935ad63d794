/*
 * Shows a single loading and offers three actions: going back, opening it in the header edit view,
 * or completing it. Init receives the loading as navigation data. Completing asks the user to
 * confirm, marks the loading complete and not uploaded, saves it locally, asks the sync manager to
 * sync loadings and then returns to the loading list.
 */
using Xamarin.Forms;
using lansavik.WorkshopAssistant.Database.Models;
using lansavik.WorkshopAssistant.Server;
using lansavik.WorkshopAssistant.Views.Loading;

namespace lansavik.WorkshopAssistant.ViewModels.Loading
{
    public class LoadingActionViewModel : BaseViewModel
    {
        #region Public Properties
        /// <summary>
        /// The edit and complete commands refresh their can-execute state only when SetValueRef
        /// reports that the loading changed.
        /// </summary>
        public Database.Models.Loading Loading { get => m_lLoading; private set { if (SetValueRef(ref m_lLoading, value)) { ActionEditCommand.ChangeCanExecute(); ActionCompleteCommand.ChangeCanExecute(); } } }

        #endregion

        #region Commands

        public Command BackCommand { get; }

        public Command ActionEditCommand { get; }

        public Command ActionCompleteCommand { get; }
        #endregion
        #region Private Fields
        private Database.Models.Loading m_lLoading;


        #endregion

        public LoadingActionViewModel()
        {
            BackCommand = new Command(this.DoBack);
            ActionEditCommand = new Command(this.DoActionEdit);
            ActionCompleteCommand = new Command(this.DoActionComplete);
        }

        protected override void Init(object initData)
        {
            // Any other kind of init data leaves Loading unset.
            if (initData is Database.Models.Loading l)
            {
                Loading = l;
            }
        }

        private async void DoBack()
        {
            await PopPage();
        }

        private async void DoActionEdit()
        {
            // Passes this same Loading object on, so the edit view works on this instance.
            await ReplacePage<LoadingCreateEditHeaderView>(Loading);
        }

        private async void DoActionComplete()
        {
            if (await DisplayAlert("Complete Loading", "Are you sure you want to complete this loading? You will no longer be able to edit this loading.",
                                   "Yes, complete it", "No, keep it open"))
            {
                // The record is flagged as not uploaded so the loadings sync triggered below picks
                // up the changed status. Saving comes before the sync trigger so the stored record
                // already holds the change.
                m_lLoading.Status = SyveTro.Enums.LoadingStatusEnum.Complete;
                m_lLoading.Uploaded = false;

                m_lLoading.Save();

                SyncManager.TriggerSync(SyncManager.SyncComponents.Loadings);

                await PopToPage<LoadingListView>();
            }
        }
    }
}
