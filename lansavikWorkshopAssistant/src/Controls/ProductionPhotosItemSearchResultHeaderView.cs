/*
 * Shows the header for production-photo item search results, using a grid made once at
 * construction by ProductionPhotosItemSearchResultViewBuilder.
 */
using lansavik.WorkshopAssistant.Helpers;
using Xamarin.Forms;

namespace lansavik.WorkshopAssistant.Controls
{
    public class ProductionPhotosItemSearchResultHeaderView : ContentView
    {
        private Grid m_gContainer = null;

        public ProductionPhotosItemSearchResultHeaderView()
        {
            BuildControl();
        }

        private void BuildControl()
        {
            // The builder defines the layout; this view only hosts the returned grid as its
            // Content.
            m_gContainer = ProductionPhotosItemSearchResultViewBuilder.BuildItemSearchResultViewHeader();

            Content = m_gContainer;
        }
    }
}
