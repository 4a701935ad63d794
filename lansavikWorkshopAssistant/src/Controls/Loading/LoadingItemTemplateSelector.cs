using Xamarin.Forms;

using lansavik.WorkshopAssistant.Database.Models;
namespace lansavik.WorkshopAssistant.Controls.Loading
{
    /// <summary>
    /// Class to determine which LoadingItem Template should be chosen.
    /// </summary>
    public class LoadingItemTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// The DataTemplate for resolved LoadingItems.
        /// </summary>
        public DataTemplate ResolvedTemplate { get; set; }

        /// <summary>
        /// The DataTemplate for unresolved LoadingItems.
        /// </summary>
        public DataTemplate UnresolvedTemplate { get; set; }

        /// <summary>
        /// The DataTemplate for errored LoadingItems.
        /// </summary>
        public DataTemplate ErrorTemplate { get; set; }

        /// <summary>
        /// Class which determines whichc templat to use for a given Loading Item.
        /// </summary>
        /// <param name="item">The Loading Item currently being examined.</param>
        /// <param name="container">The container which will hold the Loading Item.</param>
        /// <returns>The DataTemplate to use for the given LoadingItem.</returns>
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            LoadingItem piItem;

            piItem = item as LoadingItem;
            if (piItem != null)
            {
                if (piItem.Resolved)
                {
                    return ResolvedTemplate;
                }
                else
                {
                    // Both a null and an empty error count as having no error.
                    if (!string.IsNullOrEmpty(piItem.ResolveError))
                    {
                        return ErrorTemplate;
                    }
                    return UnresolvedTemplate;
                }
            }

            // Any other type gets a null template.
            return null;
        }
    }
}
