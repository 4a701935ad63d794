/*
 * Supplies the list row template and header grid for item search results, both laid out from the
 * configured field names through ViewBuilderBase.
 */
using Xamarin.Forms;
using lansavik.WorkshopAssistant.Database.Models;

namespace lansavik.WorkshopAssistant.Helpers
{
    public class ProductionPhotosItemSearchResultViewBuilder : ViewBuilderBase
    {
        private DataTemplate m_dtItemDataTemplate;

        public DataTemplate ItemDataTemplate
        {
            get
            {
                if (m_dtItemDataTemplate == null)
                {
                    // Built once per builder instance with the field names read now, so this
                    // instance's template ignores later changes to that setting.
                    m_dtItemDataTemplate = ViewBuilderBase.BuildListViewBody<ItemSearchResult>(Settings.ProductionPhotos_ItemSearchResultFields);
                }

                return m_dtItemDataTemplate;
            }
        }

        public static Grid BuildItemSearchResultViewHeader() { return ViewBuilderBase.BuildListViewHeader<ItemSearchResult>(Settings.ProductionPhotos_ItemSearchResultFields); }
    }
}
