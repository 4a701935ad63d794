using Xamarin.Forms;

namespace lansavik.WorkshopAssistant.Controls
{
    public partial class ItemSelector2 : ContentView
    {
#if false
        public ItemSelector2()
        {
            InitializeComponent();
        }
#endif

        /// <summary>
        /// Builds the row template: one Auto column for quantity and four equal Star columns, plus
        /// a 1-unit second row that holds the separator under all five columns.
        /// </summary>
        private DataTemplate CreateItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var grid = new Grid();
                // Binds the whole row's style to the item's CurrentStyle, so each row's look
                // follows its item.
                grid.SetBinding(VisualElement.StyleProperty, "CurrentStyle");
                grid.RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = new GridLength(1) }
                };
                grid.ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star }
                };

                var quantityLabel = CreateItemLabel("Quantity", 0, new Thickness(5, 0, 0, 0));
                // A dynamic resource, so a change to JobSelectorQtyWidth resizes the quantity
                // column in rows already shown.
                quantityLabel.SetDynamicResource(VisualElement.WidthRequestProperty, "JobSelectorQtyWidth");
                grid.Children.Add(quantityLabel);

                grid.Children.Add(CreateItemLabel("MarkName", 1, new Thickness(0)));
                grid.Children.Add(CreateItemLabel("Description", 2, new Thickness(0)));
                grid.Children.Add(CreateItemLabel("ContractName", 3, new Thickness(0)));
                grid.Children.Add(CreateItemLabel("Length", 4, new Thickness(0, 0, 5, 0)));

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

                // MultiSelectViewCell wraps the grid so rows can take part in selecting several
                // items.
                return new MultiSelectViewCell { View = grid };
            });
        }

        private Label CreateItemLabel(string path, int column, Thickness margin)
        {
            var label = new Label
            {
                HorizontalOptions = LayoutOptions.Fill,
                Margin = margin
            };
            label.SetBinding(Label.TextProperty, path);
            Grid.SetRow(label, 0);
            Grid.SetColumn(label, column);
            label.Style = FindStyle("JA_ListViewItemStyleWrapped");
            return label;
        }

#if false
        /// <summary>
        /// Looks in this control's resources first, then the application's; a key in neither makes
        /// the indexer throw, and a non-Style value fails the cast.
        /// </summary>
        private Style FindStyle(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return (Style)value;
            return (Style)Application.Current.Resources[key];
        }
#endif
    }
}
