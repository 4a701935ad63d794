/*
 * Backs the final signature step of a delivery, showing its shipping agent and trailer and
 * recording completion. Complete stamps the UTC signature time, marks the delivery Complete and
 * not uploaded, saves the Deliveries table, triggers a delivery sync and returns to the delivery
 * list. Back replaces this page with the photos page for the same delivery.
 */
using System;
using Xamarin.Forms;
using lansavik.WorkshopAssistant.Database;
using lansavik.WorkshopAssistant.Helpers;
using lansavik.WorkshopAssistant.Server;
using lansavik.WorkshopAssistant.Views.Delivery;
using SyveTro.Enums;

namespace lansavik.WorkshopAssistant.ViewModels.Delivery
{
    public class DeliveryDeliverSignatureViewModel : BaseViewModel
    {
        #region Private variables

        private Database.Models.Delivery m_dDelivery;

        #endregion

        #region Properties

        /// <summary>Delivery</summary>
        public Database.Models.Delivery Delivery
        {
            get { return m_dDelivery; }
            // ShippingAgentTrailer is computed from the delivery, so its change is raised with
            // every new delivery.
            private set { if (this.SetValueRef(ref m_dDelivery, value, "Delivery")) this.NotifyPropertyChanged(nameof(ShippingAgentTrailer)); }
        }

        /// <summary>Shipping agent and trailer names, shown as "agent / trailer"</summary>
        public string ShippingAgentTrailer
        {
            get
            {
                // With no delivery loaded the view gets null rather than a bare separator.
                if (m_dDelivery == null) return null;
                // A missing ID or one that no longer resolves gives a null name, which
                // concatenates as empty, e.g. agent "North" with no trailer shows "North / ".
                string strShippingAgent = m_dDelivery.ShippingAgentID.HasValue ? Database.Models.ShippingAgent.GetByID(m_dDelivery.ShippingAgentID.Value)?.Name : null;
                string strTrailer = m_dDelivery.TrailerID.HasValue ? Database.Models.Trailer.GetByID(m_dDelivery.TrailerID.Value)?.Name : null;
                return strShippingAgent + " / " + strTrailer;
            }
        }

        /// <summary>Back command</summary>
        public Command BackCommand { get; }

        /// <summary>On complete command</summary>
        public Command CompleteCommand { get; }

        #endregion

        #region Constructor

        /// <summary>Constructor</summary>
        public DeliveryDeliverSignatureViewModel()
        {
            this.BackCommand = new Command(this.DoBack);
            this.CompleteCommand = new Command(this.DoComplete);
        }
        #endregion

        #region Functions

        /// <summary>Initialisation</summary>
        /// <param name="initData">Initialisation data</param>
        protected override void Init(object initData)
        {
            if (initData is Database.Models.Delivery dDelivery)
                this.Delivery = dDelivery;
        }

        /// <summary>Back command</summary>
        private async void DoBack() { await this.ReplacePage<DeliveryDeliverPhotosView>(this.Delivery); }

        /// <summary>On complete command</summary>
        private async void DoComplete()
        {
            // The loading indicator is cleared in finally on every path.
            this.SetLoadingRunning("Saving data...");

            try
            {
                // Record delivery and trigger a sync
                this.Delivery.SignatureTimestampUtc = DateTime.UtcNow;
                // The delivery is flagged as not uploaded so the completed state is sent by the
                // sync triggered below.
                this.Delivery.Uploaded = false;
                this.Delivery.StatusID = DeliveryStatusEnum.Complete;
                // If saving throws, the sync and navigation are skipped and the error is shown,
                // leaving the user on this page.
                Database.Database.Deliveries.Save();
                SyncManager.TriggerSync(SyncManager.SyncComponents.Deliveries);

                // Return now we are finished
                await this.PopToPage<DeliveryListView>();
            }
            catch (Exception e) { await this.DisplayAlert("Error", "There was an error saving the data.\r\n\r\n" + e.Message, "OK"); }
            finally { this.SetLoadingComplete(); }
        }
        #endregion
    }
}
