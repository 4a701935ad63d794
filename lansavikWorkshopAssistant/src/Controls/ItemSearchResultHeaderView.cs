using lansavik.WorkshopAssistant.Helpers;
using Xamarin.Forms;

namespace lansavik.WorkshopAssistant.Controls
{
    /// <summary>
    /// Provides the functionality for an item search results header
    /// </summary>
    public class ItemSearchResultHeaderView : ContentView
    {
        private Grid m_gContainer = null;

        /// <summary>
        /// Initialises the control
        /// </summary>
        public ItemSearchResultHeaderView()
        {
            // Render the view
            BuildControl();
        }

        private void BuildControl()
        {
            // Build the header
            m_gContainer = ItemSearchResultViewBuilder.BuildItemSearchResultViewHeader();

            // Show the header
            Content = m_gContainer;
        }
    }
}
