namespace lansavik.WorkshopAssistant.Controls
{
    using lansavik.WorkshopAssistant.Converters;
    using lansavik.WorkshopAssistant.Models;

    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    /// <summary>
    /// <para name="summary">This content view is used for each job item displayed when searching for book in or return phase.</para>
    /// <para name="change_summary">
    ///     Containing multi grid columns with dynamic resources and styles to hold data relevant to the book in phases.
    /// </para>
    /// </summary>
    public partial class ItemSelector2 : ContentView
    {
        /// <summary>
        /// <para name="summary">Raises the property change notification for the given property.</para>
        /// </summary>
        protected override void OnPropertyChanged(string propertyName = null)
        {
   
            base.OnPropertyChanged(propertyName);
        }

        /// <summary>
        /// <para name="summary">Builds the cell for one job item: quantity, mark name, phase, contract and process, with a separator line below.</para>
        /// </summary>
        private object LoadDataTemplate()
        {
            var cell = new MultiSelectViewCell();

            var grid = new Grid();
            // The whole row's style follows the bound item's CurrentStyle, which is how a selected
            // row gets highlighted.
            grid.SetBinding(VisualElement.StyleProperty, "CurrentStyle");
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            // A fixed 1-unit row holds the separator line below the data row.
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
            // Only the quantity column sizes to its content; the other four share the remaining
            // width equally.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var quantityLabel = CreateItemLabel("Quantity", 0);
            // Width comes from a dynamic resource, so it follows changes to JobSelectorQtyWidth at
            // run time.
            quantityLabel.SetDynamicResource(VisualElement.WidthRequestProperty, "JobSelectorQtyWidth");
            quantityLabel.Margin = new Thickness(5, 0, 0, 0);
            grid.Children.Add(quantityLabel);

            grid.Children.Add(CreateItemLabel("MarkName", 1));
            grid.Children.Add(CreateItemLabel("Phase", 2));
            grid.Children.Add(CreateItemLabel("ContractName", 3));

            var processLabel = CreateItemLabel("ProcessName", 4);
            processLabel.Margin = new Thickness(0, 0, 5, 0);
            grid.Children.Add(processLabel);

            var separator = new BoxView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Style = FindStyle("ListSeparatorStyle")
            };
            Grid.SetRow(separator, 1);
            Grid.SetColumn(separator, 0);
            // Spans all five columns so the separator runs the full row width.
            Grid.SetColumnSpan(separator, 5);
            grid.Children.Add(separator);

            cell.View = grid;
            return cell;
        }

        private Label CreateItemLabel(string path, int column)
        {
            var label = new Label
            {
                HorizontalOptions = LayoutOptions.Fill,
                Style = FindStyle("JA_ListViewItemStyleWrapped")
            };
            // The binding path is resolved against the cell's BindingContext, the job item.
            label.SetBinding(Label.TextProperty, path);
            Grid.SetRow(label, 0);
            Grid.SetColumn(label, column);
            return label;
        }

        private Style FindStyle(string key)
        {
            // Looks in this view's own resources first, so a local style of the same key overrides
            // the application-wide one.
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return (Style)value;
            }

            // Fallback when the key is not in this view's resources; the indexer throws
            // KeyNotFoundException if the application resources lack the key too, and the cast
            // throws if the value is not a Style.
            return (Style)Application.Current.Resources[key];
        }
    }
}
