using Xamarin.Forms;

namespace lansavik.WorkshopAssistant.Controls
{
    public partial class ItemSelector2 : ContentView
    {
        // Named elements created by the InitializeComponent in JobSelector2.xaml.cs.
        private Label lblLeftItemsTitle;
        private Grid gPaging;
        private Button butPageBackward;
        private Button butPageForward;
        private JobListView lvLeftItems;
        private Button butLeftAddSingle;
        private Button butLeftAddMultiple;
        private JobListView lvRightItems;
        private Button butRightRemoveSingle;
        private Button butRightRemoveMultiple;

        /// <summary>
        /// Row for column display mode MEMBER: quantity, mark name, bundle, contract and process,
        /// with a separator line below.
        /// </summary>
        private Cell CreateMemberItemCell()
        {
            var cell = new MultiSelectViewCell();

            var grid = new Grid();
            grid.SetBinding(VisualElement.StyleProperty, "CurrentStyle");
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var quantityLabel = CreateItemLabel("Quantity", 0);
            quantityLabel.SetDynamicResource(VisualElement.WidthRequestProperty, "JobSelectorQtyWidth");
            quantityLabel.Margin = new Thickness(5, 0, 0, 0);
            grid.Children.Add(quantityLabel);

            grid.Children.Add(CreateItemLabel("MarkName", 1));
            grid.Children.Add(CreateItemLabel("Bundle", 2));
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
            Grid.SetColumnSpan(separator, 5);
            grid.Children.Add(separator);

            cell.View = grid;
            return cell;
        }

        /// <summary>
        /// Adds the "Toggle Select" row menu, as the PHASE row of the left list has it.
        /// </summary>
        private Cell AddToggleSelectAction(Cell cell)
        {
            var toggleSelectItem = new MenuItem
            {
                Text = "Toggle Select",
                IsDestructive = false
            };
            toggleSelectItem.Clicked += MenuItemToggleSelect_Clicked;
            cell.ContextActions.Add(toggleSelectItem);
            return cell;
        }

        // Row templates of the two lists, one per column display mode (MEMBER, ASSEMBLY, PHASE);
        // JobListView picks one by Settings.JobAssistant_ColumnDisplayMode.
        private sealed class LeftItemsTemplate1
        {
            internal object[] parentValues;
            internal ItemSelector2 root;

            internal object LoadDataTemplate()
            {
                return root.AddToggleSelectAction(root.CreateMemberItemCell());
            }
        }

        private sealed class LeftItemsTemplate2
        {
            internal object[] parentValues;
            internal ItemSelector2 root;

            internal object LoadDataTemplate()
            {
                return root.AddToggleSelectAction((Cell)root.CreateItemTemplate().CreateContent());
            }
        }

        private sealed class LeftItemsTemplate3
        {
            internal object[] parentValues;
            internal ItemSelector2 root;

            internal object LoadDataTemplate()
            {
                return new mo { root = root }.LoadDataTemplate();
            }
        }

        private sealed class RightItemsTemplate1
        {
            internal object[] parentValues;
            internal ItemSelector2 root;

            internal object LoadDataTemplate()
            {
                return root.CreateMemberItemCell();
            }
        }

        private sealed class RightItemsTemplate2
        {
            internal object[] parentValues;
            internal ItemSelector2 root;

            internal object LoadDataTemplate()
            {
                return root.CreateItemTemplate().CreateContent();
            }
        }

        private sealed class RightItemsTemplate3
        {
            internal object[] parentValues;
            internal ItemSelector2 root;

            internal object LoadDataTemplate()
            {
                return root.LoadDataTemplate();
            }
        }

        private sealed partial class mo
        {
            internal ItemSelector2 root;
        }
    }
}
