using Xamarin.Forms;

namespace lansavik.WorkshopAssistant.Controls
{
    public partial class ItemSelector2 : ContentView
    {
        // Named elements created by the InitializeComponent in ItemSelector2.Layout.cs.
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
        /// Row for column display mode MEMBER: the PHASE row's layout (quantity, mark name, ...,
        /// contract and process, with a separator line below) with the bundle in the third column.
        /// </summary>
        private Cell CreateMemberItemCell()
        {
            var cell = (ViewCell)LoadDataTemplate();
            ((Grid)cell.View).Children[2].SetBinding(Label.TextProperty, "Bundle");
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
                return new PhaseToggleTemplate { root = root }.LoadDataTemplate();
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

        private sealed partial class PhaseToggleTemplate
        {
            internal ItemSelector2 root;
        }
    }
}
