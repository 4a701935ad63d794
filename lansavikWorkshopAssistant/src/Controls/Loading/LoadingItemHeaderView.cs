using Xamarin.Forms;

using lansavik.WorkshopAssistant.Enums;

namespace lansavik.WorkshopAssistant.Controls.Loading
{
    /// <summary>
    /// Class to define the Loading Item list ViewCell header.
    /// </summary>
    public class LoadingItemHeaderView : ContentView
    {
        private Grid m_gContainer;

        /// <summary>
        /// Constructor for the LoadingItemHeaderView class.
        /// </summary>
        public LoadingItemHeaderView()
        {
            BuildControl();
        }

        /// <summary>
        /// Build the control.
        /// </summary>
        private void BuildControl()
        {
            m_gContainer = Helpers.ItemViewBuilder.BuildLoadingItemViewHeader();
            Content = m_gContainer;
        }
    }
}
