/*
 * Builds the list cells for a selectable item list. Each cell gets a context-menu action for
 * toggling selection, plus a two-row grid: five labels bound to properties of the item in the top
 * row and a thin separator in the bottom row. Named styles are looked up from the nearest
 * ancestor's resources first and then from the application's, so the lookup depends on where the
 * control sits when cells are created.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lansavik.WorkshopAssistant.Controls {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ItemSelector2 : ContentView {
        public ItemSelector2 () {
            InitializeComponent ();
        }

        private Cell CreateItemCell () {
            var cell = new MultiSelectViewCell ();

            var toggleSelectItem = new MenuItem {
                Text = "Toggle Select",
                IsDestructive = false
            };
            // The handler is subscribed on every new cell, so each cell carries its own menu item.
            toggleSelectItem.Clicked += MenuItemToggleSelect_Clicked;
            cell.ContextActions.Add (toggleSelectItem);

            var grid = new Grid {
                RowDefinitions = {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = new GridLength (1) }
                },
                ColumnDefinitions = {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };
            // The binding resolves against the cell's item, so each item supplies its own grid
            // style through CurrentStyle.
            grid.SetBinding (VisualElement.StyleProperty, "CurrentStyle");

            var quantityLabel = CreateItemLabel ("Quantity");
            // A dynamic resource keeps the width in step if the resource is replaced later; the
            // Auto column then sizes to this width.
            quantityLabel.SetDynamicResource (VisualElement.WidthRequestProperty, "JobSelectorQtyWidth");
            quantityLabel.Margin = new Thickness (5, 0, 0, 0);
            grid.Children.Add (quantityLabel, 0, 0);

            grid.Children.Add (CreateItemLabel ("MarkName"), 1, 0);
            grid.Children.Add (CreateItemLabel ("Description"), 2, 0);
            grid.Children.Add (CreateItemLabel ("ContractName"), 3, 0);

            var lengthLabel = CreateItemLabel ("Length");
            lengthLabel.Margin = new Thickness (0, 0, 5, 0);
            grid.Children.Add (lengthLabel, 4, 0);

            var separator = new BoxView {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Style = (Style)FindStaticResource ("ListSeparatorStyle")
            };
            // Left 0, right 5, top 1, bottom 2: the separator fills all five columns of the 1-unit
            // second row.
            grid.Children.Add (separator, 0, 5, 1, 2);

            cell.View = grid;
            return cell;
        }

        private Label CreateItemLabel (string bindingPath) {
            var label = new Label {
                HorizontalOptions = LayoutOptions.Fill,
                Style = (Style)FindStaticResource ("JA_ListViewItemStyleWrapped")
            };
            label.SetBinding (Label.TextProperty, bindingPath);
            return label;
        }

        private object FindStaticResource (string key) {
            // The walk stops at the first match, so a key defined on a closer ancestor overrides
            // the same key further up.
            for (Element element = this; element != null; element = element.Parent) {
                if (element is VisualElement visual && visual.Resources != null && visual.Resources.TryGetValue (key, out var value))
                    return value;
            }
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue (key, out var appValue))
                return appValue;
            // Cell creation throws here if a style key exists nowhere in the tree or the
            // application.
            throw new KeyNotFoundException ($"StaticResource not found for key {key}");
        }
    }
}
