using System.ComponentModel;

using Xamarin.Forms;
using lansavik.WorkshopAssistant.Database.Models;
using lansavik.WorkshopAssistant.Enums;

namespace lansavik.WorkshopAssistant.Controls.Delivery
{
    /// <summary>
    /// A class to display a Delivery History Item in a ViewCell.
    /// </summary>
    public class DeliveryItemViewCell : ViewCell
    {
        /// <summary>
        /// The Delivery Item to be displayed.
        /// </summary>
        private DeliveryItem m_diItem;

        /// <summary>
        /// The root container for the Delivery Item view cell.
        /// </summary>
        private Grid m_gContainer;

        /// <summary>
        /// The Grid layout for an unresolved Delivery Item.
        /// </summary>
        private Grid m_gUnresolvedItem;

        /// <summary>
        /// The Grid layout for a resolved Delivery Item.
        /// </summary>
        private Grid m_gResolvedItem;

        /// <summary>
        /// The Grid layout for an errored Delivery Item.
        /// </summary>
        private Grid m_gErroredItem;

        /// <summary>
        /// The actual Delivery Item to be rendered.
        /// </summary>
        public static readonly BindableProperty DeliveryItemProperty = BindableProperty.Create(nameof(DeliveryItem), typeof(DeliveryItem),
            typeof(DeliveryItemViewCell), null, BindingMode.OneWay, null,
            OnDeliveryItemPropertyChanged);

        /// <summary>
        /// Callback for when the Delivery Item property value changes.
        /// </summary>
        /// <param name="bindable">The source of the change.</param>
        /// <param name="oldValue">The old Delivery Item value.</param>
        /// <param name="newValue">The new Delivery Item value.</param>
        private static void OnDeliveryItemPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            DeliveryItemViewCell dioItem;

            dioItem = bindable as DeliveryItemViewCell;
            dioItem?.SetDeliveryItem(newValue as DeliveryItem);
        }

        /// <summary>
        /// Get and set the Delivery Item to be rendered.
        /// </summary>
        public DeliveryItem DeliveryItem
        {
            get => (DeliveryItem)GetValue(DeliveryItemProperty);
            set => SetValue(DeliveryItemProperty, value);
        }

        /// <summary>
        /// Constructor for the DeliveryItemViewCell class.
        /// </summary>
        public DeliveryItemViewCell()
        {
            BuildControl();
        }

        /// <summary>
        /// Build the control.
        /// </summary>
        private void BuildControl()
        {
            (Grid gLayout, Grid gUnresolved, Grid gResolved, Grid gErrored) Response;

            Response = Helpers.ItemViewBuilder.BuildDeliveryItemViewBody();

            m_gContainer = Response.gLayout;
            m_gUnresolvedItem = Response.gUnresolved;
            m_gResolvedItem = Response.gResolved;
            m_gErroredItem = Response.gErrored;

            View = m_gContainer;
        }

        /// <summary>
        /// Set the underlying Delivery Item. 
        /// </summary>
        /// <param name="diItem"></param>
        private void SetDeliveryItem(DeliveryItem diItem)
        {
            if (m_diItem != null)
            {
                // Unsubscribe from the previous item before switching. Otherwise the old item
                // would keep this cell alive and keep driving its visibility after the cell is
                // recycled.
                m_diItem.PropertyChanged -= OnItemPropertyUpdated;
            }

            m_diItem = diItem;
            // All three grids are bound, even hidden ones, so switching visibility later needs no
            // rebinding.
            m_gUnresolvedItem.BindingContext = m_diItem;
            m_gResolvedItem.BindingContext = m_diItem;
            m_gErroredItem.BindingContext = m_diItem;

            // When the item is null, the grids keep whatever visibility they had last.
            if (m_diItem != null)
            {
                m_diItem.PropertyChanged += OnItemPropertyUpdated;
                // Visibility is applied at once, because no change event will fire for the item's
                // current state.
                SetDisposition(m_diItem.Disposition);
            }
        }

        /// <summary>
        /// Called when the underlying Delivery History Item is changed.
        /// </summary>
        /// <param name="sender">The sender of the change.</param>
        /// <param name="e">The event data associated with the change.</param>
        private void OnItemPropertyUpdated(object sender, PropertyChangedEventArgs e)
        {
            // Only Disposition affects which grid is shown. Other property changes reach the grids
            // through their bindings.
            if (e.PropertyName == "Disposition")
            {
                SetDisposition(m_diItem.Disposition);
            }
        }

        /// <summary>
        /// Set the current Delivery History Item disposition.
        /// </summary>
        /// <param name="dideDisposition"></param>
        private void SetDisposition(ItemDispositionEnum dideDisposition)
        {
            switch (dideDisposition)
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
