/*
 * Supplies the list header and the item template for item search results, both laid out from the
 * ProductionDeliveryNote_ItemSearchResultFields setting so their columns line up.
 */
using Xamarin.Forms;

using lansavik.WorkshopAssistant.Database.Models;

namespace lansavik.WorkshopAssistant.Helpers
{
    /// <summary>
    /// Used to cache and provide access to any views derived from item search results.
    /// </summary>
    /// <seealso cref="lansavik.WorkshopAssistant.Helpers.ViewBuilderBase" />
    public class ItemSearchResultViewBuilder : ViewBuilderBase
    {
        /// <summary>
        /// Built on the first read and cached per instance. A change to the fields setting after
        /// that is not reflected in the template.
        /// </summary>
        public DataTemplate ItemDataTemplate
        {
            get
            {
                if (m_dtItemDataTemplate == null)
                    m_dtItemDataTemplate = BuildListViewBody<ItemSearchResult>(Settings.ProductionDeliveryNote_ItemSearchResultFields,"Item.");

                return m_dtItemDataTemplate;
            }
        }

        /// <summary>
        /// Static and not cached: each call builds a new header grid from the current setting.
        /// </summary>
        public static Grid BuildItemSearchResultViewHeader()
        {
            return BuildListViewHeader<ItemSearchResult>(Settings.ProductionDeliveryNote_ItemSearchResultFields);
        }

        #region Member Variables
        private DataTemplate m_dtItemDataTemplate;
        #endregion
    }
}
