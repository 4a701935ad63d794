using System;
using Xamarin.Forms;

using lansavik.WorkshopAssistant.Database;
using lansavik.WorkshopAssistant.Database.Models;
using lansavik.WorkshopAssistant.Helpers;
using lansavik.WorkshopAssistant.Managers;
using lansavik.WorkshopAssistant.Server;
using lansavik.WorkshopAssistant.Views.Delivery;

namespace lansavik.WorkshopAssistant.ViewModels.Delivery
{
    /// <summary>
    /// View model to the Delivery Action page
    /// </summary>
    public class DeliveryActionViewModel : BaseViewModel
    {
        #region Private Variables

        private Database.Models.Delivery m_dDelivery;

        #endregion

        #region Public Properties
        /// <summary>
        /// The delivery
        /// </summary>
        public Database.Models.Delivery Delivery
        {
            get => m_dDelivery;
            private set
            {
                // Button states are refreshed only when SetValueRef reports a change.
                if (SetValueRef(ref m_dDelivery, value))
                {
                    ActionEditCommand.ChangeCanExecute();
                    ActionDeliverCommand.ChangeCanExecute();
                }
            }
        }

        /// <summary>
        /// The navigate back command
        /// </summary>
        public Command BackCommand { get; }

        /// <summary>
        /// Edit command
        /// </summary>
        public Command ActionEditCommand { get; }

        /// <summary>
        /// Deliver command
        /// </summary>
        public Command ActionDeliverCommand { get; }
        #endregion

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public DeliveryActionViewModel()
        {
            // Create commands
            BackCommand = new Command(DoBack);
            // The Edit and Deliver commands have no can-execute check, so they stay enabled even
            // while Delivery is null.
            ActionEditCommand = new Command(DoActionEdit);
            ActionDeliverCommand = new Command(DoActionDeliver);
        }

        #endregion

        #region Initialize

        /// <summary>
        /// Initialize the data for this instance
        /// </summary>
        protected override void Init(object initData)
        {
            Database.Models.Delivery? dDelivery = initData as Database.Models.Delivery;
            if (dDelivery != null)
            {
                // Any other init argument leaves Delivery unset.
                Delivery = dDelivery;
            }
        }
        #endregion

        #region Command / Event Handling

        /// <summary>
        /// Navigate back to the previous page
        /// </summary>
        private async void DoBack()
        {
            await PopPage();
        }

        /// <summary>
        /// Handle edit command
        /// </summary>
        private async void DoActionEdit()
        {
            // Replacing this page means going back from the editor skips the action page.
            await ReplacePage<DeliveryCreateEditHeaderView>(Delivery);
        }

        /// <summary>
        /// Handle deliver command
        /// </summary>
        private async void DoActionDeliver()
        {
            // Delivery also replaces this page, so it skips the action page when going back.
            await ReplacePage<DeliveryDeliverPhotosView>(Delivery);
        }
        #endregion
    }
}
