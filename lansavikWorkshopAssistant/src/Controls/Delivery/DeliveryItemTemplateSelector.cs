using Xamarin.Forms;

using lansavik.WorkshopAssistant.Database.Models;
namespace lansavik.WorkshopAssistant.Controls.Delivery
{
    /// <summary>
    /// Class to determine which DeliveryItem Template should be chosen.
    /// </summary>
    public class DeliveryItemTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// The DataTemplate for resolved DeliveryItems.
        /// </summary>
        public DataTemplate ResolvedTemplate { get; set; }

        /// <summary>
        /// The DataTemplate for unresolved DeliveryItems.
        /// </summary>
        public DataTemplate UnresolvedTemplate { get; set; }

        /// <summary>
        /// The DataTemplate for errored DeliveryItems.
        /// </summary>
        public DataTemplate ErrorTemplate { get; set; }

        /// <summary>
        /// Class which determines whichc templat to use for a given delivery Item.
        /// </summary>
        /// <param name="item">The Delivery Item currently being examined.</param>
        /// <param name="container">The container which will hold the Delivery history item.</param>
        /// <returns>The DataTemplate to use for the given DeliveryItem.</returns>
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            DeliveryItem piItem;

            piItem = item as DeliveryItem;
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
