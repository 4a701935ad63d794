using System.ComponentModel;
using System.Runtime.CompilerServices;

using Xamarin.Forms;

using lansavik.WorkshopAssistant.Database.Models;
using lansavik.WorkshopAssistant.Enums;

namespace lansavik.WorkshopAssistant.Controls.Loading
{
    /// <summary>
    /// A class to display a Loading Item in a ViewCell.
    /// </summary>
    public class LoadingItemViewCell : ViewCell
    {
        /// <summary>
        /// The Loading Item to be displayed.
        /// </summary>
        private LoadingItem m_liItem;

        /// <summary>
        /// The root container for the Loading Item view cell.
        /// </summary>
        private Grid m_gContainer;

        /// <summary>
        /// The Grid layout for an unresolved Loading Item.
        /// </summary>
        private Grid m_gUnresolvedItem;

        /// <summary>
        /// The Grid layout for a resolved Loading Item.
        /// </summary>
        private Grid m_gResolvedItem;

        /// <summary>
        /// The Grid layout for an errored Loading Item.
        /// </summary>
        private Grid m_gErroredItem;

        /// <summary>
        /// The actual Loading Item to be rendered.
        /// </summary>
        public static readonly BindableProperty LoadingItemProperty = BindableProperty.Create(nameof(LoadingItem), typeof(LoadingItem),
            typeof(LoadingItemViewCell), null, BindingMode.OneWay, null,
            OnLoadingItemPropertyChanged);

        /// <summary>
        /// Callback for when the Loading Item property value changes.
        /// </summary>
        /// <param name="bindable">The source of the change.</param>
        /// <param name="oldValue">The old Loading Item value.</param>
        /// <param name="newValue">The new Loading Item value.</param>
        private static void OnLoadingItemPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            LoadingItemViewCell lioHistoryItem;

            lioHistoryItem = bindable as LoadingItemViewCell;
            lioHistoryItem?.SetLoadingItem(newValue as LoadingItem);
        }

        /// <summary>
        /// Get and set the Loading Item to be rendered.
        /// </summary>
        public LoadingItem LoadingItem
        {
            get => (LoadingItem)GetValue(LoadingItemProperty);
            set => SetValue(LoadingItemProperty, value);
        }

        /// <summary>
        /// Constructor for the LoadingItemViewCell class.
        /// </summary>
        public LoadingItemViewCell()
        {
            BuildControl();
        }

        /// <summary>
        /// Build the control.
        /// </summary>
        private void BuildControl()
        {
            (Grid gLayout, Grid gUnresolved, Grid gResolved, Grid gErrored) Response;

            Response = Helpers.ItemViewBuilder.BuildLoadingItemViewBody();

            m_gContainer = Response.gLayout;
            m_gUnresolvedItem = Response.gUnresolved;
            m_gResolvedItem = Response.gResolved;
            m_gErroredItem = Response.gErrored;

            View = m_gContainer;
        }

        /// <summary>
        /// Set the underlying Loading Item.
        /// </summary>
        /// <param name="liItem"></param>
        private void SetLoadingItem(LoadingItem liItem)
        {
            if (m_liItem != null)
            {
                // Unsubscribe from the previous item before switching. Otherwise the old item
                // would keep this cell alive and keep driving its visibility after the cell is
                // recycled.
                m_liItem.PropertyChanged -= OnItemPropertyUpdated;
            }

            m_liItem = liItem;
            // All three grids are bound, even hidden ones, so switching visibility later needs no
            // rebinding.
            m_gUnresolvedItem.BindingContext = m_liItem;
            m_gResolvedItem.BindingContext = m_liItem;
            m_gErroredItem.BindingContext = m_liItem;

            // When the item is null, the grids keep whatever visibility they had last.
            if (m_liItem != null)
            {
                m_liItem.PropertyChanged += OnItemPropertyUpdated;
                // Visibility is applied at once, because no change event will fire for the item's
                // current state.
                SetDisposition(m_liItem.Disposition);
            }
        }

        /// <summary>
        /// Called when the contaned Loading Item is changed.
        /// </summary>
        /// <param name="sender">The sender of the change.</param>
        /// <param name="e">The event data associated with the change.</param>
        private void OnItemPropertyUpdated(object sender, PropertyChangedEventArgs e)
        {
            // Only Disposition affects which grid is shown. Other property changes reach the grids
            // through their bindings.
            if (e.PropertyName == "Disposition")
            {
                SetDisposition(m_liItem.Disposition);
            }
        }

        /// <summary>
        /// Set the current Loading Item disposition.
        /// </summary>
        /// <param name="ideDisposition">The Loading Item disposition to use.</param>
        private void SetDisposition(ItemDispositionEnum ideDisposition)
        {
            switch (ideDisposition)
            {
                case ItemDispositionEnum.Unresolved:
                    m_gUnresolvedItem.IsVisible = true;
                    m_gResolvedItem.IsVisible = false;
                    m_gErroredItem.IsVisible = false;
                    break;

                case ItemDispositionEnum.Resolved:
                    m_gUnresolvedItem.IsVisible = false;
                    m_gResolvedItem.IsVisible = true;
                    m_gErroredItem.IsVisible = false;
                    break;
                case ItemDispositionEnum.Errored:
                    m_gUnresolvedItem.IsVisible = false;
                    m_gResolvedItem.IsVisible = false;
                    m_gErroredItem.IsVisible = true;
                    break;

                default:
                    m_gUnresolvedItem.IsVisible = true;
                    m_gResolvedItem.IsVisible = false;
                    m_gErroredItem.IsVisible = false;
                    break;
            }
        }
    }
}
