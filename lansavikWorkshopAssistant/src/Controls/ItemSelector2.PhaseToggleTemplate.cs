/*
 * Builds the visual for one row of an item list: a multi-select cell holding a grid that shows
 * quantity, mark name, phase, contract name and process name in five columns, with a thin
 * separator row below. A "Toggle Select" context action on the cell forwards clicks to root's
 * MenuItemToggleSelect_Clicked. LoadDataTemplate assembles the cell, and CreateItemLabel makes
 * each bound label.
 */
using System;
using Xamarin.Forms;

namespace lansavik.WorkshopAssistant.Controls
{
    public partial class ItemSelector2
    {
        #region Private member
        private sealed partial class PhaseToggleTemplate
        {
            /// <summary>
            /// Creates fresh controls on every call, so no two rows share a menu item, cell or
            /// grid.
            /// </summary>
            internal object LoadDataTemplate()
            {
                MenuItem toggleSelectItem = new MenuItem
                {
                    Text = "Toggle Select",
                    IsDestructive = false
                };
                toggleSelectItem.Clicked += new EventHandler(root.MenuItemToggleSelect_Clicked);

                MultiSelectViewCell multiSelectViewCell = new MultiSelectViewCell();
                multiSelectViewCell.ContextActions.Add(toggleSelectItem);

                Grid grid = new Grid();
                // The row's style follows the item's CurrentStyle value, so the same template can
                // look different per item.
                grid.SetBinding(VisualElement.StyleProperty, new Binding("CurrentStyle"));
                // Row 0 fits the labels; row 1 is one unit high and holds only the separator.
                grid.RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = new GridLength(1) }
                };
                // Column 0 sizes to the quantity label; the other four split the remaining width
                // equally.
                grid.ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star }
                };

                Label quantityLabel = CreateItemLabel("Quantity", 0);
                // Because column 0 is Auto, the JobSelectorQtyWidth resource effectively sets the
                // quantity column width for every row.
                quantityLabel.SetDynamicResource(VisualElement.WidthRequestProperty, "JobSelectorQtyWidth");
                quantityLabel.Margin = new Thickness(5.0, 0.0, 0.0, 0.0);
                grid.Children.Add(quantityLabel);

                grid.Children.Add(CreateItemLabel("MarkName", 1));
                grid.Children.Add(CreateItemLabel("Phase", 2));
                grid.Children.Add(CreateItemLabel("ContractName", 3));

                Label processLabel = CreateItemLabel("ProcessName", 4);
                // Together with the quantity label's left margin, this insets the text 5 units
                // from both row edges.
                processLabel.Margin = new Thickness(0.0, 0.0, 5.0, 0.0);
                grid.Children.Add(processLabel);

                BoxView separator = new BoxView
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                separator.SetDynamicResource(VisualElement.StyleProperty, "ListSeparatorStyle");
                Grid.SetRow(separator, 1);
                Grid.SetColumn(separator, 0);
                // Spanning all five columns draws the line across the full row width.
                Grid.SetColumnSpan(separator, 5);
                grid.Children.Add(separator);

                multiSelectViewCell.View = grid;
                return multiSelectViewCell;
            }

            /// <summary>
            /// Binds the label's text to the given property of the row's item and places it in row
            /// 0; column must be 0 to 4 to land inside the grid.
            /// </summary>
            private static Label CreateItemLabel(string path, int column)
            {
                Label label = new Label
                {
                    HorizontalOptions = LayoutOptions.Fill
                };
                label.SetBinding(Label.TextProperty, new Binding(path));
                label.SetDynamicResource(VisualElement.StyleProperty, "JA_ListViewItemStyleWrapped");
                Grid.SetRow(label, 0);
                Grid.SetColumn(label, column);
                return label;
            }
        }
        #endregion
    }
}
