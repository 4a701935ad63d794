using Xamarin.Forms;

namespace lansavik.WorkshopAssistant.Controls.Delivery
{
    /// <summary>
    /// Class to define the Delivery History list ViewCell header.
    /// </summary>
    public class DeliveryItemHeaderView : ContentView
    {
        /// <summary>
        /// The container for the layout.
        /// </summary>
        private Grid m_gContainer;

        /// <summary>
        /// Constructor for the DeliveryItemHeaderView class.
        /// </summary>
        public DeliveryItemHeaderView()
        {
            BuildControl();
        }

        /// <summary>
        /// Build the control.
        /// </summary>
        private void BuildControl()
        {
            m_gContainer = Helpers.ItemViewBuilder.BuildDeliveryItemViewHeader();
            Content = m_gContainer;
        }
    }
}
