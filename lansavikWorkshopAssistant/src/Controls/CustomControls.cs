/*
 * Arranges child views into rows and provides a multi-select list built on a Xamarin.Forms
 * ListView. MinSizeFlowLayout runs one routine, DoLayout, for both measuring and arranging. That
 * routine packs visible children into rows by treating each as MinWidth wide, splits each row's
 * width evenly and centers each child in its slot. MultiSelectGenericListView keeps a proxy list
 * of SelectableItem wrappers that mirrors ItemsSource. It keeps each wrapper's Selected flag in
 * step with the SelectedItems collection through the change events of both collections, matching
 * items by reference rather than by equality. MultiSelectViewCell adds nothing to ViewCell.
 */
using lansavik.WorkshopAssistant.Database;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms;

namespace lansavik.WorkshopAssistant.Controls
{
    /// <summary>
    /// Flow layout whose row breaks depend only on MinWidth and Spacing, not on the children's
    /// measured widths; the slots of every row then stretch across the full layout width.
    /// </summary>
    public class MinSizeFlowLayout : Xamarin.Forms.Layout<Xamarin.Forms.View>
    {
        /// <summary>
        /// Result of one DoLayout run: the size pair that OnMeasure reports, plus one entry per
        /// child, in Children order, that LayoutChildren uses to place them.
        /// </summary>
        private class LayoutProps
        {
            public Xamarin.Forms.Size RequestSize { get; set; }
            public Xamarin.Forms.Size MinSize { get; set; }

            public override string ToString()
            {
                return String.Format(
                    "LayoutProps RequestSize=({0:0.###},{1:0.###}) MinSize=({2:0.###},{3:0.###})",
                    RequestSize.Width,
                    RequestSize.Height,
                    MinSize.Width,
                    MinSize.Height);
            }
            /// <summary>
            /// Holds an entry for every child, visible or not; hidden children are never put in a
            /// row, so they keep a zero position and size.
            /// </summary>
            public List<LayoutPropsView> Views { get; set; } = new List<LayoutPropsView>();
        }

        /// <summary>
        /// Placement of one child. X and WidthShare describe the child's slot in its row, while
        /// Width is the child's own width, which can be narrower than the slot.
        /// </summary>
        private class LayoutPropsView
        {
            public Xamarin.Forms.View View { get; set; }
            public double X { get; set; }
            public double Width { get; set; }
            public double MinWidth { get; set; }
            public double Y { get; set; }
            public double Height { get; set; }
            public double MinHeight { get; set; }
            public double WidthShare { get; set; }
            /// <summary>
            /// Centers the child horizontally in its slot: with X=0, WidthShare=300 and Width=200
            /// the rectangle starts at 50. Height is the row height shared by all children in the
            /// row.
            /// </summary>
            public Xamarin.Forms.Rectangle Rect
            {
                get
                {
                    return new Xamarin.Forms.Rectangle(
                        X + (WidthShare - Width) / 2.0,
                        Y,
                        Width,
                        Height);
                }
            }

            public LayoutPropsView(Xamarin.Forms.View vView)
            {
                View = vView;
            }

            public override string ToString()
            {
                return String.Format(
                    "LayoutPropsView View={0} Loc=({1:0.###},{2:0.###}) Size=({3:0.###},{4:0.###}) MinSize=({5:0.###},{6:0.###})",
                    View.ToString(),
                    X,
                    Y,
                    Width,
                    Height,
                    MinWidth,
                    MinHeight);
            }
        }

        #region Spacing Property
        /// <summary>
        /// Gap used both between children in a row and between rows; defaults to 7.
        /// </summary>
        public static Xamarin.Forms.BindableProperty SpacingProperty = Xamarin.Forms.BindableProperty.Create(
            "Spacing",
            typeof(double),
            typeof(MinSizeFlowLayout),
            7.0,
            Xamarin.Forms.BindingMode.OneWay,
            propertyChanged: OnSpacingChanged);

        [DefaultValue(7.0)]
        public double Spacing { get { return (double)GetValue(SpacingProperty); } set { SetValue(SpacingProperty, value); } }

        /// <summary>
        /// Copy of Spacing that DoLayout reads as a plain field; OnSpacingChanged keeps it current,
        /// and it starts at the same 7.0 as the property default.
        /// </summary>
        private double m_dblSpacing = 7.0;

        /// <summary>
        /// Ignores values that are not a double; otherwise stores the new gap and invalidates the
        /// layout so the rows are recomputed.
        /// </summary>
        private static void OnSpacingChanged(BindableObject bindable, object oldValue, object newValue)
        {
            MinSizeFlowLayout lFlow = bindable as MinSizeFlowLayout;
            if (lFlow != null && newValue is double)
            {
                double dblSpacing = (double)newValue;
                lFlow.SetSpacing(dblSpacing);
            }
        }

        private void SetSpacing(double dblSpacing)
        {
            m_dblSpacing = dblSpacing;
            InvalidateLayout();
        }
        #endregion

        #region MinWidth Property
        /// <summary>
        /// Width that each visible child is assumed to take when deciding row breaks; defaults to
        /// 800.
        /// </summary>
        public static Xamarin.Forms.BindableProperty MinWidthProperty = Xamarin.Forms.BindableProperty.Create(
            "MinWidth",
            typeof(double),
            typeof(MinSizeFlowLayout),
            800.0,
            Xamarin.Forms.BindingMode.OneWay,
            propertyChanged: OnMinWidthChanged);

        [DefaultValue(800.0)]
        public double MinWidth { get { return (double)GetValue(MinWidthProperty); } set { SetValue(MinWidthProperty, value); } }

        private double m_dblMinWidth = 800.0;
        /// <summary>
        /// Same pattern as OnSpacingChanged: a double value is copied into m_dblMinWidth and the
        /// layout is invalidated.
        /// </summary>
        private static void OnMinWidthChanged(BindableObject bindable, object oldValue, object newValue)
        {
            MinSizeFlowLayout lFlow = bindable as MinSizeFlowLayout;
            if (lFlow != null && newValue is double)
            {
                double dblWidth = (double)newValue;
                lFlow.SetMinWidth(dblWidth);
            }
        }

        private void SetMinWidth(double dblMinWidth)
        {
            m_dblMinWidth = dblMinWidth;
            InvalidateLayout();
        }
        #endregion

        #region MinHeight Property
        /// <summary>
        /// Lower bound on the vertical space each row takes when rows are stacked; it does not
        /// change the height given to the children themselves.
        /// </summary>
        public static Xamarin.Forms.BindableProperty MinHeightProperty = Xamarin.Forms.BindableProperty.Create(
            "MinHeight",
            typeof(double),
            typeof(MinSizeFlowLayout),
            0.0,
            Xamarin.Forms.BindingMode.OneWay,
            propertyChanged: OnMinHeightChanged);

        [DefaultValue(0.0)]
        public double MinHeight { get { return (double)GetValue(MinHeightProperty); } set { SetValue(MinHeightProperty, value); } }

        private double m_dblMinHeight = 0.0;
        /// <summary>
        /// A double value is copied into m_dblMinHeight and the layout is invalidated, as for the
        /// other two properties.
        /// </summary>
        private static void OnMinHeightChanged(BindableObject bindable, object oldValue, object newValue)
        {
            MinSizeFlowLayout lFlow = bindable as MinSizeFlowLayout;
            if (lFlow != null && newValue is double)
            {
                double dblHeight = (double)newValue;
                lFlow.SetMinHeight(dblHeight);
            }
        }

        private void SetMinHeight(double dblMinHeight)
        {
            m_dblMinHeight = dblMinHeight;
            InvalidateLayout();
        }
        #endregion

        protected override void OnChildMeasureInvalidated()
        {
            base.OnChildMeasureInvalidated();
        }

        /// <summary>
        /// Measures by running the full row layout at offset zero. The requested width is always
        /// the width constraint passed in, and the minimum size comes from the children's minimum
        /// sizes.
        /// </summary>
        protected override Xamarin.Forms.SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            LayoutProps lpInfo = DoLayout(0.0, 0.0, widthConstraint, heightConstraint);
            return new Xamarin.Forms.SizeRequest(lpInfo.RequestSize, lpInfo.MinSize);
        }

        /// <summary>
        /// Runs the same layout with the real bounds, so the row breaks match those measured for
        /// the same width, then places every child, hidden ones included, in its computed
        /// rectangle.
        /// </summary>
        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            LayoutProps lpInfo = DoLayout(x, y, width, height);

            foreach (LayoutPropsView lpvView in lpInfo.Views)
            {
                Xamarin.Forms.Layout.LayoutChildIntoBoundingRegion(lpvView.View, lpvView.Rect);
            }
        }

        /// <summary>
        /// Measures a child against its slot. Width is the larger of requested and minimum width,
        /// capped at the slot width, and height is treated the same way against the available
        /// height. The second value returned is the child's uncapped minimum size.
        /// </summary>
        private (Xamarin.Forms.Size, Xamarin.Forms.Size) GetChildSize(Xamarin.Forms.View vView,
                                                                     double dblAvailableWidth,
                                                                     double dblAvailableHeight)
        {
            Xamarin.Forms.SizeRequest sReq = vView.Measure(dblAvailableWidth, dblAvailableHeight);

            double dblItemWidth = Math.Min(Math.Max(sReq.Request.Width, sReq.Minimum.Width), dblAvailableWidth);
            double dblItemHeight = Math.Max(sReq.Request.Height, sReq.Minimum.Height);
            dblItemHeight = Math.Min(dblItemHeight, dblAvailableHeight);

            return (new Xamarin.Forms.Size(dblItemWidth, dblItemHeight), sReq.Minimum);
        }

        /// <summary>
        /// Works in two stages: first it groups visible children into rows, then it measures each
        /// row and stacks the rows downward. The offsets shift every computed position and are zero
        /// when called from OnMeasure.
        /// </summary>
        private LayoutProps DoLayout(double dblXOff, double dblYOff, double dblLayoutAreaWidth, double dblLayoutAreaHeight)
        {
            LayoutProps lpInfo = new LayoutProps();
            List<List<LayoutPropsView>> lRows = new List<List<LayoutPropsView>>();

            // Running width of the current row, counted in MinWidth units plus gaps; zero means
            // the row is still empty.
            double dblCurW = 0.0;
            List<LayoutPropsView> lRow = new List<LayoutPropsView>();
            foreach (Xamarin.Forms.View vChild in Children)
            {
                LayoutPropsView lpvView = new LayoutPropsView(vChild);
                lpInfo.Views.Add(lpvView);
                if (vChild.IsVisible)
                {
                    // The first child of a row always goes in, even when MinWidth exceeds the area
                    // width, so no row is ever left empty.
                    if (dblCurW == 0.0)
                    {
                        lRow.Add(lpvView);
                        dblCurW += m_dblMinWidth;
                    }
                    else if ((dblCurW + m_dblSpacing + m_dblMinWidth) > dblLayoutAreaWidth)
                    {
                        // With area width 1000, MinWidth 300 and Spacing 10, three children bring
                        // the running width to 920, so a fourth would need 1230 and starts a new
                        // row.
                        lRows.Add(lRow);
                        dblCurW = 0.0;
                        lRow = new List<LayoutPropsView>();
                        lRow.Add(lpvView);
                        dblCurW += m_dblMinWidth;
                    }
                    else
                    {
                        lRow.Add(lpvView);
                        dblCurW += m_dblSpacing + m_dblMinWidth;
                    }
                }
            }

            // Closes the last row. With no visible children nothing is added, and the empty-size
            // branch below is taken.
            if (lRow.Count > 0)
            {
                lRows.Add(lRow);
            }

            if (lRows.Count > 0)
            {
                // Height totals start at minus one gap and add one gap per row, so n rows get n-1
                // gaps between them.
                double dblTotH = -m_dblSpacing, dblTotW = 0.0, dblMinTot = -m_dblSpacing;
                foreach (List<LayoutPropsView> lRowView in lRows)
                {
                    // Slot width per child is the area width minus the gaps between children,
                    // split evenly. With width 1000, three children and spacing 10, each slot is
                    // (1000 - 30 + 10) / 3 = 326.67, and the three slots plus two gaps fill 1000
                    // exactly.
                    double dblWidthItem = (dblLayoutAreaWidth - (m_dblSpacing * lRowView.Count) + m_dblSpacing) / lRowView.Count;

                    double dblMaxH = 0.0, dblRowMinWidth = -m_dblSpacing, dblRowMinHeight = 0.0, dblX = 0.0;
                    dblTotH += m_dblSpacing;
                    dblMinTot += m_dblSpacing;
                    foreach (LayoutPropsView lpvView in lRowView)
                    {
                        (Xamarin.Forms.Size sSize, Xamarin.Forms.Size sMinSize) = GetChildSize(lpvView.View, dblWidthItem, dblLayoutAreaHeight);

                        // Each child is measured against its slot width and the full area height;
                        // slots run left to right, one slot plus one gap apart.
                        lpvView.X = dblX + dblXOff;
                        lpvView.Width = sSize.Width;
                        lpvView.MinWidth = sMinSize.Width;
                        lpvView.Y = dblTotH + dblYOff;

                        // The row is as tall as its tallest child, and its minimum height is the
                        // largest child minimum.
                        if (dblMaxH < sSize.Height)
                        {
                            dblMaxH = sSize.Height;
                        }

                        if (dblRowMinHeight < sMinSize.Height)
                        {
                            dblRowMinHeight = sMinSize.Height;
                        }

                        dblX += dblWidthItem + m_dblSpacing;
                        // Row minimum width adds each child's minimum width plus one gap, starting
                        // from minus one gap, so gaps are counted only between children.
                        dblRowMinWidth += lpvView.MinWidth + m_dblSpacing;
                    }

                    // A second loop over the row is needed because the row height is only known
                    // once all its children are measured; every child gets the same height and
                    // slot width.
                    foreach (LayoutPropsView lpvView in lRowView)
                    {
                        lpvView.Height = dblMaxH;
                        lpvView.MinHeight = dblRowMinHeight;
                        lpvView.WidthShare = dblWidthItem;
                    }

                    // The next row starts below this row's height or MinHeight, whichever is
                    // larger, while the children themselves keep the row's measured height.
                    dblTotH += Math.Max(dblMaxH, m_dblMinHeight);
                    dblMinTot += Math.Max(dblRowMinHeight, m_dblMinHeight);

                    // The layout's minimum width is the widest row minimum.
                    if (dblTotW < dblRowMinWidth)
                    {
                        dblTotW = dblRowMinWidth;
                    }
                }

                lpInfo.RequestSize = new Xamarin.Forms.Size(dblLayoutAreaWidth, dblTotH);
                lpInfo.MinSize = new Xamarin.Forms.Size(dblTotW, dblMinTot);
            }
            else
            {
                // With no visible children the layout still requests the full width but no height.
                lpInfo.RequestSize = new Xamarin.Forms.Size(dblLayoutAreaWidth, 0.0);
                lpInfo.MinSize = new Xamarin.Forms.Size(0.0, 0.0);
            }

            return lpInfo;
        }
    }

    /// <summary>
    /// Shows ItemsSource through a list of SelectableItem wrappers. Tapping an item adds it to or
    /// removes it from SelectedItems, and that collection's change events set each wrapper's
    /// Selected flag. While SelectedItems is not bound, a tap selects nothing.
    /// </summary>
    public class MultiSelectGenericListView<T> : Xamarin.Forms.ContentView
    {
        #region ItemsSource Bindable Property
        public static readonly Xamarin.Forms.BindableProperty ItemsSourceProperty = Xamarin.Forms.BindableProperty.Create(
            "ItemsSource",
            typeof(System.Collections.ObjectModel.ObservableCollection<T>),
            typeof(MultiSelectGenericListView<T>),
            null,
            BindingMode.OneWay,
            null,
            OnItemsSourcePropertyChanged);

        public System.Collections.ObjectModel.ObservableCollection<T> ItemsSource
        {
            get { return (System.Collections.ObjectModel.ObservableCollection<T>)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        /// <summary>
        /// A null value or one of another type is ignored, so clearing the binding leaves the
        /// previous source attached and its wrappers shown.
        /// </summary>
        private static void OnItemsSourcePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            MultiSelectGenericListView<T> mslUpdate = bindable as MultiSelectGenericListView<T>;
            if (mslUpdate != null)
            {
                ObservableCollection<T> ocCollection = newValue as ObservableCollection<T>;
                if (ocCollection != null)
                {
                    mslUpdate.SetItemsSourceCollection(ocCollection);
                }
            }
        }
        #endregion

        #region SelectedItems Bindable Property
        public static readonly Xamarin.Forms.BindableProperty SelectedItemsProperty = Xamarin.Forms.BindableProperty.Create(
            "SelectedItems",
            typeof(System.Collections.ObjectModel.ObservableCollection<T>),
            typeof(MultiSelectGenericListView<T>),
            null,
            Xamarin.Forms.BindingMode.OneWay,
            null,
            OnSelectedItemsPropertyChanged);

        public System.Collections.ObjectModel.ObservableCollection<T> SelectedItems
        {
            get { return (System.Collections.ObjectModel.ObservableCollection<T>)GetValue(SelectedItemsProperty); }
            set { SetValue(SelectedItemsProperty, value); }
        }

        /// <summary>
        /// As with ItemsSource, a null value is ignored and the current selection collection stays
        /// in use.
        /// </summary>
        private static void OnSelectedItemsPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            MultiSelectGenericListView<T> mslUpdate = bindable as MultiSelectGenericListView<T>;
            if (mslUpdate != null)
            {
                ObservableCollection<T> ocSelection = newValue as ObservableCollection<T>;
                if (ocSelection != null)
                {
                    mslUpdate.SetSelectedItemsCollection(ocSelection);
                }
            }
        }
        #endregion

        #region HasSelectedItems Read Only Property
        /// <summary>
        /// Set only from inside the control; the OneWayToSource default lets a binding push the
        /// flag out to its source.
        /// </summary>
        public static readonly Xamarin.Forms.BindableProperty HasSelectedItemsProperty = Xamarin.Forms.BindableProperty.Create(
            "HasSelectedItems",
            typeof(bool),
            typeof(MultiSelectGenericListView<T>),
            false,
            Xamarin.Forms.BindingMode.OneWayToSource);

        public bool HasSelectedItems
        {
            get { return (bool)GetValue(HasSelectedItemsProperty); }
            private set { SetValue(HasSelectedItemsProperty, value); }
        }
        #endregion

        #region ItemTemplate Bindable Property
        public static readonly Xamarin.Forms.BindableProperty ItemTemplateProperty = Xamarin.Forms.BindableProperty.Create(
            "ItemTemplate",
            typeof(Xamarin.Forms.DataTemplate),
            typeof(MultiSelectGenericListView<T>),
            null,
            BindingMode.OneWay,
            null,
            OnItemTemplatePropertyChanged);

        public Xamarin.Forms.DataTemplate ItemTemplate
        {
            get { return (Xamarin.Forms.DataTemplate)GetValue(ItemTemplateProperty); }
            set { SetValue(ItemTemplateProperty, value); }
        }

        /// <summary>
        /// A null template is ignored and the ListView keeps its current template.
        /// </summary>
        private static void OnItemTemplatePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            MultiSelectGenericListView<T> mslUpdate = bindable as MultiSelectGenericListView<T>;
            if (mslUpdate != null)
            {
                DataTemplate dtItemTemplate = newValue as DataTemplate;
                if (dtItemTemplate != null)
                {
                    mslUpdate.SetItemTemplate(dtItemTemplate);
                }
            }
        }
        #endregion

        /// <summary>
        /// Wrappers shown by the ListView, one per ItemsSource item in the same order; the ListView
        /// is bound to this list, never to ItemsSource directly.
        /// </summary>
        private ObservableCollection<SelectableItem<T>> m_ocProxyItems = new ObservableCollection<SelectableItem<T>>();
        /// <summary>
        /// Collections whose change handlers are currently attached; each stays null until a
        /// non-null collection is set.
        /// </summary>
        private ObservableCollection<T> m_ocItemsSource = null;
        private ObservableCollection<T> m_ocSelectedItems = null;
        private Xamarin.Forms.ListView m_lvItems = null;

        public MultiSelectGenericListView() : base()
        {
            m_lvItems = new Xamarin.Forms.ListView();
            m_lvItems.VerticalOptions = Xamarin.Forms.LayoutOptions.Fill;
            m_lvItems.SeparatorVisibility = Xamarin.Forms.SeparatorVisibility.None;
            m_lvItems.HasUnevenRows = true;
            // Taps are the only input the control handles.
            m_lvItems.ItemTapped += lvItems_ItemTapped;

            m_lvItems.Margin = new Xamarin.Forms.Thickness(0);

            Content = m_lvItems;
        }

        /// <summary>
        /// Toggles the tapped item's membership in SelectedItems. The wrapper's flag is not changed
        /// here; the Add or Remove event that SelectedItems raises updates it and HasSelectedItems.
        /// </summary>
        private void lvItems_ItemTapped(object sender, Xamarin.Forms.ItemTappedEventArgs e)
        {
            SelectableItem<T> siSelectable = e.Item as SelectableItem<T>;
            if (siSelectable != null && m_ocSelectedItems != null)
            {
                if (siSelectable.Selected)
                {
                    m_ocSelectedItems.Remove(siSelectable.Item);
                }
                else
                {
                    m_ocSelectedItems.Add(siSelectable.Item);
                }
            }

            // Clears the ListView's own single selection after every tap so its built-in highlight
            // does not stay on a row; the wrappers carry the selection instead.
            m_lvItems.SelectedItem = null;
        }

        /// <summary>
        /// Mirrors each change to ItemsSource in the proxy list, using the indexes the event
        /// reports.
        /// </summary>
        private void m_ocItemsSource_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    AddItems(e.NewItems, e.NewStartingIndex);
                    break;
                case NotifyCollectionChangedAction.Remove:
                    RemoveItems(e.OldItems, e.OldStartingIndex, true);
                    break;
                case NotifyCollectionChangedAction.Replace:
                    RemoveItems(e.OldItems, e.OldStartingIndex, true);
                    AddItems(e.NewItems, e.NewStartingIndex);
                    break;
                case NotifyCollectionChangedAction.Move:
                    // A move removes the old entries without dropping their selections, then
                    // reinserts them. AddItems creates fresh wrappers, which take their Selected
                    // flag from SelectedItems again.
                    RemoveItems(e.OldItems, e.OldStartingIndex, false);
                    AddItems(e.NewItems, e.NewStartingIndex);
                    break;
                // Selection is cleared first, while the wrappers still exist, so the Reset that
                // SelectedItems raises clears their flags and updates HasSelectedItems before the
                // proxy list is emptied.
                case NotifyCollectionChangedAction.Reset:
                    if (m_ocSelectedItems != null) m_ocSelectedItems.Clear();
                    m_ocProxyItems.Clear();
                    break;
            }
        }

        /// <summary>
        /// Sets the Selected flag of the wrappers whose items entered or left SelectedItems, then
        /// recomputes HasSelectedItems. Only the first wrapper holding a given reference is
        /// changed.
        /// </summary>
        private void m_ocSelectedItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (T item in e.NewItems)
                    {
                        foreach (SelectableItem<T> siSelectable in m_ocProxyItems)
                        {
                            if (ReferenceEquals(siSelectable.Item, item))
                            {
                                siSelectable.Selected = true;
                                break;
                            }
                        }
                    }
                    UpdateSelectionState();
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (T item in e.OldItems)
                    {
                        foreach (SelectableItem<T> siSelectable in m_ocProxyItems)
                        {
                            if (ReferenceEquals(siSelectable.Item, item))
                            {
                                siSelectable.Selected = false;
                                break;
                            }
                        }
                    }
                    UpdateSelectionState();
                    break;
                // Old items are unselected before new ones are selected, so an item that appears
                // on both sides ends up selected.
                case NotifyCollectionChangedAction.Replace:
                    foreach (T item in e.OldItems)
                    {
                        foreach (SelectableItem<T> siSelectable in m_ocProxyItems)
                        {
                            if (ReferenceEquals(siSelectable.Item, item))
                            {
                                siSelectable.Selected = false;
                                break;
                            }
                        }
                    }
                    foreach (T item in e.NewItems)
                    {
                        foreach (SelectableItem<T> siSelectable in m_ocProxyItems)
                        {
                            if (ReferenceEquals(siSelectable.Item, item))
                            {
                                siSelectable.Selected = true;
                                break;
                            }
                        }
                    }
                    UpdateSelectionState();
                    break;
                // Order within SelectedItems does not affect any flag.
                case NotifyCollectionChangedAction.Move:
                    break;
                // A Reset carries no item list, so every wrapper is unselected.
                case NotifyCollectionChangedAction.Reset:
                    if (m_ocItemsSource != null)
                    {
                        foreach (SelectableItem<T> siSelectable in m_ocProxyItems)
                        {
                            siSelectable.Selected = false;
                        }
                    }
                    UpdateSelectionState();
                    break;
            }
        }

        /// <summary>
        /// Removes the wrappers for lstItems from the proxy list. When blnRemoveSelections is set,
        /// it also drops those items from SelectedItems; Move passes false so the selection
        /// survives the reinsert.
        /// </summary>
        private void RemoveItems(System.Collections.IList lstItems, int intStartIndex, bool blnRemoveSelections)
        {
            List<SelectableItem<T>> lstRemoved = new List<SelectableItem<T>>();
            // With a known start index the removed items were contiguous, and each RemoveAt shifts
            // the later entries down: removing two items at index 3 takes out position 3 and then
            // the new position 3, formerly 4.
            if (intStartIndex >= 0)
            {
                for (int i = 0; i < lstItems.Count; i++)
                {
                    m_ocProxyItems.RemoveAt(intStartIndex);
                }
            }
            else
            {
                // Without an index, wrappers are matched by reference and gathered first, because
                // removing from m_ocProxyItems while enumerating it would throw. Every wrapper
                // holding a removed reference goes, not only the first.
                foreach (T item in lstItems)
                {
                    foreach (SelectableItem<T> siSelectable in m_ocProxyItems)
                    {
                        if (ReferenceEquals(siSelectable.Item, item) && !lstRemoved.Contains(siSelectable))
                        {
                            lstRemoved.Add(siSelectable);
                        }
                    }
                }

                foreach (SelectableItem<T> siSelectable in lstRemoved)
                {
                    m_ocProxyItems.Remove(siSelectable);
                }
            }

            // Each removal from SelectedItems raises its own Remove event, which updates the flags
            // and HasSelectedItems.
            if (blnRemoveSelections && m_ocSelectedItems != null)
            {
                foreach (T item in lstItems)
                {
                    if (m_ocSelectedItems.Contains(item))
                    {
                        m_ocSelectedItems.Remove(item);
                    }
                }
            }
        }

        /// <summary>
        /// Inserts a wrapper for each new item unless a wrapper for the same reference is already
        /// in the proxy list, in which case the item is skipped. New wrappers start selected when
        /// their item is already in SelectedItems.
        /// </summary>
        private void AddItems(System.Collections.IList lstItems, int intStartIndex)
        {
            foreach (T item in lstItems)
            {
                SelectableItem<T> siSelectable = null;

                foreach (SelectableItem<T> siCur in m_ocProxyItems)
                {
                    if (ReferenceEquals(siCur.Item, item))
                    {
                        siSelectable = siCur;
                        break;
                    }
                }

                if (siSelectable == null)
                {
                    siSelectable = new SelectableItem<T>(item) { Selected = IsSelected(item) };
                    // Advancing the index keeps inserted items in event order: adding a and b at
                    // index 2 puts a at 2 and b at 3.
                    if (intStartIndex >= 0)
                    {
                        m_ocProxyItems.Insert(intStartIndex, siSelectable);
                        intStartIndex++;
                    }
                    else
                    {
                        m_ocProxyItems.Add(siSelectable);
                    }
                }
            }
        }

        /// <summary>
        /// Uses reference comparison, so an equal but distinct object in SelectedItems does not
        /// select an item; returns false while no selection collection is set.
        /// </summary>
        private bool IsSelected(T item)
        {
            return m_ocSelectedItems != null && m_ocSelectedItems.Any(s => ReferenceEquals(s, item));
        }

        /// <summary>
        /// HasSelectedItems here reflects selected wrappers, not the count of SelectedItems, so
        /// selected items missing from ItemsSource do not count; it stays false while no
        /// ItemsSource is set.
        /// </summary>
        private void UpdateSelectionState()
        {
            bool blnSelection = false;

            if (m_ocItemsSource != null)
            {
                foreach (SelectableItem<T> siSelectable in m_ocProxyItems)
                {
                    if (siSelectable.Selected)
                    {
                        blnSelection = true;
                        break;
                    }
                }
            }

            m_lvItems.SelectedItem = null;
            HasSelectedItems = blnSelection;
        }

        /// <summary>
        /// Unhooks the previous source before attaching the new one, so changes in an old
        /// collection no longer alter the proxy list. The wrappers are rebuilt with their Selected
        /// flag taken from the existing SelectedItems.
        /// </summary>
        private void SetItemsSourceCollection(ObservableCollection<T> ocItemsSource)
        {
            if (m_ocItemsSource != null)
            {
                m_ocItemsSource.CollectionChanged -= m_ocItemsSource_CollectionChanged;

                // The ListView is detached while the proxy list is cleared and refilled, and is
                // bound again only after all wrappers exist.
                m_lvItems.ItemsSource = null;
                m_ocItemsSource = null;
            }

            m_ocProxyItems.Clear();
            if (ocItemsSource != null)
            {
                foreach (T item in ocItemsSource)
                {
                    m_ocProxyItems.Add(new SelectableItem<T>(item) { Selected = IsSelected(item) });
                }

                m_ocItemsSource = ocItemsSource;
                m_ocItemsSource.CollectionChanged += m_ocItemsSource_CollectionChanged;

                m_lvItems.ItemsSource = m_ocProxyItems;
            }
        }

        /// <summary>
        /// Replaces the selection collection and sets HasSelectedItems from its count. Wrapper
        /// flags are updated to match the items in the new collection.
        /// </summary>
        private void SetSelectedItemsCollection(ObservableCollection<T> ocSelectedItems)
        {
            if (m_ocSelectedItems != null)
            {
                m_ocSelectedItems.CollectionChanged -= m_ocSelectedItems_CollectionChanged;
            }
            m_ocSelectedItems = ocSelectedItems;
            // Flags are synced from the new collection's current content; later changes reach the
            // wrappers through the handler attached below.
            foreach (SelectableItem<T> siSelectable in m_ocProxyItems) { siSelectable.Selected = IsSelected(siSelectable.Item); }

            if (m_ocSelectedItems != null)
            {
                m_ocSelectedItems.CollectionChanged += m_ocSelectedItems_CollectionChanged;


                // This count includes entries with no matching wrapper, unlike
                // UpdateSelectionState, which counts only selected wrappers.
                HasSelectedItems = m_ocSelectedItems.Count > 0;
            }
        }

        /// <summary>
        /// Cells built from this template get SelectableItem wrappers as their items, not raw
        /// items, because the ListView is bound to the proxy list.
        /// </summary>
        private void SetItemTemplate(Xamarin.Forms.DataTemplate dtTemplate)
        {
            m_lvItems.ItemTemplate = dtTemplate;
        }
    }

    /// <summary>
    /// ViewCell subclass with no members of its own; it behaves exactly like ViewCell.
    /// </summary>
    public class MultiSelectViewCell : Xamarin.Forms.ViewCell
    {
    }
}
