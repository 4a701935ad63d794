// Stand-in for the CardsView package (PanCardView), which NuGet does not serve here: a cover-flow
// view that shows the selected item through its template (a ViewCell root is unwrapped), keeps
// SelectedItem and SelectedIndex in step (both two-way) and moves with its arrow controls. The
// sliding and scaling animation is the renderer's part and is not drawn.
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using PanCardView.Processors;
using Xamarin.Forms;

namespace PanCardView
{
    public class CoverFlowView : AbsoluteLayout
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(CoverFlowView), null,
            propertyChanged: (b, o, n) => ((CoverFlowView)b).OnItemsSourceChanged(o as INotifyCollectionChanged, n as INotifyCollectionChanged));
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(CoverFlowView), null,
            propertyChanged: (b, o, n) => ((CoverFlowView)b).ShowSelectedItem());
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(CoverFlowView), null, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((CoverFlowView)b).OnSelectedItemChanged());
        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(CoverFlowView), -1, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((CoverFlowView)b).OnSelectedIndexChanged());
        public static readonly BindableProperty IsCyclicalProperty = BindableProperty.Create(nameof(IsCyclical), typeof(bool), typeof(CoverFlowView), true);
        public static readonly BindableProperty PositionShiftValueProperty = BindableProperty.Create(nameof(PositionShiftValue), typeof(double), typeof(CoverFlowView), 0d);

        private View m_vSelectedItemView;

        /// <summary>
        /// No pan gesture is attached, so only the arrow controls' Move changes the selection here,
        /// whereas PanCardView's views also move on a swipe.
        /// </summary>
        public CoverFlowView(CoverFlowProcessor processor)
        {
            Processor = processor;
        }

        public CoverFlowProcessor Processor { get; }

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }

        public object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        public int SelectedIndex
        {
            get => (int)GetValue(SelectedIndexProperty);
            set => SetValue(SelectedIndexProperty, value);
        }

        public bool IsCyclical
        {
            get => (bool)GetValue(IsCyclicalProperty);
            set => SetValue(IsCyclicalProperty, value);
        }

        public double PositionShiftValue
        {
            get => (double)GetValue(PositionShiftValueProperty);
            set => SetValue(PositionShiftValueProperty, value);
        }

        private List<object> Items => ItemsSource?.Cast<object>().ToList() ?? new List<object>();

        // Used by the arrow controls: one item back or forward, wrapping round only when cyclical.
        internal void Move(int step)
        {
            int intCount = Items.Count;
            if (intCount == 0)
            {
                return;
            }

            int intIndex = SelectedIndex + step;
            if (intIndex < 0 || intIndex >= intCount)
            {
                if (!IsCyclical)
                {
                    return;
                }
                intIndex = (intIndex % intCount + intCount) % intCount;
            }

            SelectedIndex = intIndex;
        }

        private void OnItemsSourceChanged(INotifyCollectionChanged nccOld, INotifyCollectionChanged nccNew)
        {
            if (nccOld != null)
            {
                nccOld.CollectionChanged -= Items_CollectionChanged;
            }
            if (nccNew != null)
            {
                nccNew.CollectionChanged += Items_CollectionChanged;
            }

            Items_CollectionChanged(null, null);
        }

        // The selected item keeps its selection; when it is gone, the item now at its position (or the last) is selected.
        private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            List<object> lstItems = Items;
            int intIndex = SelectedItem == null ? -1 : lstItems.IndexOf(SelectedItem);

            if (intIndex < 0 && lstItems.Count > 0)
            {
                intIndex = System.Math.Min(System.Math.Max(SelectedIndex, 0), lstItems.Count - 1);
                SelectedItem = lstItems[intIndex];
            }
            else if (intIndex < 0)
            {
                SelectedItem = null;
            }

            SelectedIndex = intIndex;
        }

        private void OnSelectedItemChanged()
        {
            SelectedIndex = SelectedItem == null ? -1 : Items.IndexOf(SelectedItem);
            ShowSelectedItem();
        }

        private void OnSelectedIndexChanged()
        {
            List<object> lstItems = Items;
            if (SelectedIndex >= 0 && SelectedIndex < lstItems.Count && !Equals(lstItems[SelectedIndex], SelectedItem))
            {
                SelectedItem = lstItems[SelectedIndex];
            }
        }

        /// <summary>
        /// Only the selected item gets a view, and it fills the whole layout; PanCardView's cover
        /// flow also shows the neighbouring items beside it, spaced by PositionShiftValue, which
        /// this stub never reads.
        /// </summary>
        private void ShowSelectedItem()
        {
            if (m_vSelectedItemView != null)
            {
                Children.Remove(m_vSelectedItemView);
                m_vSelectedItemView = null;
            }

            object objItem = SelectedItem;
            if (objItem == null || ItemTemplate == null)
            {
                return;
            }

            DataTemplate dtTemplate = ItemTemplate is DataTemplateSelector dtsSelector ? dtsSelector.SelectTemplate(objItem, this) : ItemTemplate;
            object objContent = dtTemplate.CreateContent();
            View vItem = objContent as View ?? (objContent as ViewCell)?.View;
            if (vItem == null)
            {
                return;
            }

            vItem.BindingContext = objItem;
            SetLayoutFlags(vItem, AbsoluteLayoutFlags.All);
            SetLayoutBounds(vItem, new Rectangle(0, 0, 1, 1));
            m_vSelectedItemView = vItem;
            Children.Insert(0, vItem);
        }
    }
}
