/*
 * Builds the row template for a list of job items and lets each row be selected or unselected
 * through a "Toggle Select" context action. The constructor assigns a template whose factory
 * builds, for each row, a five-column grid of labels bound to the item, a separator line and a
 * context menu item. That menu item carries the row's item as its command parameter, and the click
 * handler adds or removes that item in the list's selected items. MultiSelectViewCell changes the
 * row's view style whenever its IsSelected property changes.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Linq;

namespace lansavik.WorkshopAssistant.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ItemSelector2 : ContentView
    {
        public ItemSelector2()
        {
            // InitializeComponent has to run first, because it creates listView, which the last
            // step of the constructor uses.
            InitializeComponent();

            // The factory runs once for each cell the list creates, so every row gets its own menu
            // item, grid and labels rather than sharing instances.
            var dataTemplate = new DataTemplate(() =>
            {
                var menuItem = new MenuItem
                {
                    Text = "Toggle Select",
                };

                // A single handler serves every row, because it finds the row's item through the
                // sender's CommandParameter rather than capturing it here.
                menuItem.Clicked += (s, e) => MenuItemToggleSelect_Clicked(s, e);

                menuItem.SetValue(MenuItem.IsDestructiveProperty, false);
                // The "." path binds the parameter to the row's binding context itself, the item
                // object that MenuItemToggleSelect_Clicked reads back.
                menuItem.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));

                // The first column is sized to its content (quantity), and the other four split
                // the remaining width equally, so each gets a quarter. The second row is 1 unit
                // high and holds the separator line.
                var grid = new Grid
                {
                    ColumnDefinitions = new ColumnDefinitionCollection { new ColumnDefinition { Width = GridLength.Auto }, new ColumnDefinition { Width = GridLength.Star }, new ColumnDefinition { Width = GridLength.Star }, new ColumnDefinition { Width = GridLength.Star }, new ColumnDefinition { Width = GridLength.Star } },
                    RowDefinitions = new RowDefinitionCollection { new RowDefinition { Height = GridLength.Auto }, new RowDefinition { Height = new GridLength(1) } }
                };

                // The row's look comes from the item's CurrentStyle, so the bound item can restyle
                // its own row.
                grid.SetBinding(VisualElement.StyleProperty, new Binding("CurrentStyle"));

                var orderLabel = new Label
                {
                    Style = (Style)App.Current.Resources["JA_ListViewItemStyleWrapped"]
                };
                orderLabel.SetBinding(Label.TextProperty, new Binding("Quantity"));
                orderLabel.SetValue(Label.HorizontalOptionsProperty, LayoutOptions.Fill);
                // Taking the width from a dynamic resource gives every row the same quantity
                // column width, and rows update if that resource is replaced.
                orderLabel.SetDynamicResource(VisualElement.WidthRequestProperty, "JobSelectorQtyWidth");
                orderLabel.SetValue(Label.StyleProperty, App.Current.Resources["JA_ListViewItemStyleWrapped"]);
                orderLabel.SetValue(Label.MarginProperty, new Thickness(5, 0, 0, 0));
                orderLabel.SetValue(Grid.RowProperty, 0);
                orderLabel.SetValue(Grid.ColumnProperty, 0);
                grid.Children.Add(orderLabel);

                var lineLabel = new Label
                {
                    Style = (Style)App.Current.Resources["JA_ListViewItemStyleWrapped"]
                };

                lineLabel.SetBinding(Label.TextProperty, new Binding("MarkName"));
                lineLabel.SetValue(Label.HorizontalOptionsProperty, LayoutOptions.Fill);
                lineLabel.SetValue(Label.StyleProperty, App.Current.Resources["JA_ListViewItemStyleWrapped"]);
                lineLabel.SetValue(Grid.RowProperty, 0);
                lineLabel.SetValue(Grid.ColumnProperty, 1);
                grid.Children.Add(lineLabel);

                var groupLabel = new Label
                {
                    Style = (Style)App.Current.Resources["JA_ListViewItemStyleWrapped"]
                };
                groupLabel.SetBinding(Label.TextProperty, new Binding("Bundle"));
                groupLabel.SetValue(Label.HorizontalOptionsProperty, LayoutOptions.Fill);
                groupLabel.SetValue(Label.StyleProperty, App.Current.Resources["JA_ListViewItemStyleWrapped"]);
                groupLabel.SetValue(Grid.RowProperty, 0);
                groupLabel.SetValue(Grid.ColumnProperty, 2);
                grid.Children.Add(groupLabel);

                var subgroupLabel = new Label
                {
                    Style = (Style)App.Current.Resources["JA_ListViewItemStyleWrapped"]
                };
                subgroupLabel.SetBinding(Label.TextProperty, new Binding("ContractName"));
                subgroupLabel.SetValue(Label.HorizontalOptionsProperty, LayoutOptions.Fill);
                subgroupLabel.SetValue(Label.StyleProperty, App.Current.Resources["JA_ListViewItemStyleWrapped"]);
                subgroupLabel.SetValue(Grid.RowProperty, 0);
                subgroupLabel.SetValue(Grid.ColumnProperty, 3);
                grid.Children.Add(subgroupLabel);

                var sizeLabel = new Label
                {
                    Style = (Style)App.Current.Resources["JA_ListViewItemStyleWrapped"]
                };
                sizeLabel.SetBinding(Label.TextProperty, new Binding("ProcessName"));
                sizeLabel.SetValue(Label.HorizontalOptionsProperty, LayoutOptions.Fill);
                sizeLabel.SetValue(Label.StyleProperty, App.Current.Resources["JA_ListViewItemStyleWrapped"]);
                sizeLabel.SetValue(Label.MarginProperty, new Thickness(0, 0, 5, 0));
                sizeLabel.SetValue(Grid.RowProperty, 0);
                sizeLabel.SetValue(Grid.ColumnProperty, 4);
                grid.Children.Add(sizeLabel);

                // The separator sits in row 1 and spans all five columns, so it underlines the
                // whole row.
                var line = new BoxView();
                line.SetValue(BoxView.HorizontalOptionsProperty, LayoutOptions.FillAndExpand);
                line.SetValue(BoxView.StyleProperty, App.Current.Resources["ListSeparatorStyle"]);
                line.SetValue(Grid.RowProperty, 1);
                line.SetValue(Grid.ColumnProperty, 0);
                line.SetValue(Grid.ColumnSpanProperty, 5);
                grid.Children.Add(line);

                // Using MultiSelectViewCell instead of a plain ViewCell makes the row restyle
                // itself when its IsSelected value changes.
                var viewCell = new MultiSelectViewCell
                {
                    View = grid
                };

                viewCell.ContextActions.Add(menuItem);

                return viewCell;
            });

            listView.ItemTemplate = dataTemplate;
        }

        /// <summary>
        /// Toggles membership: an item already in SelectedItems is removed, and any other item is
        /// added.
        /// </summary>
        private void MenuItemToggleSelect_Clicked(object sender, EventArgs e)
        {
            // The "as" cast gives null when the parameter is missing or is not a JobItemModel.
            var item = ((MenuItem)sender).CommandParameter as JobItemModel;

            // In either of those cases the click does nothing.
            if (item == null)
                return;

            if (listView.SelectedItems.Contains(item))
                listView.SelectedItems.Remove(item);
            else
                listView.SelectedItems.Add(item);
        }
    }

    public partial class MultiSelectViewCell : ViewCell
    {
        public MultiSelectViewCell()
        {
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            // Other property changes are ignored. When selected, the row view gets the
            // JobItemFinish style, and when unselected its Style is set to null.
            if (propertyName == nameof(IsSelected))
                View.Style = IsSelected ? (Style)(App.Current.Resources["JobItemFinish"]) : null;
        }
    }
}
