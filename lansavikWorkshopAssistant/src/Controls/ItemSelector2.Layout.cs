/*
 * Builds this control's visual tree in code as two panes in an HVLayout: an "Items" pane with
 * paging and add buttons, and a "Selected Items" pane with remove buttons. Each pane stacks a
 * title, a column-header grid, a separator, a JobListView with three data templates, and a button
 * grid. Styles are looked up in the control's own resources first, then in the application's.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using lansavik.WorkshopAssistant.Converters;

namespace lansavik.WorkshopAssistant.Controls
{
	public partial class ItemSelector2 : ContentView
	{
		#region --- INITIALIZATION ---

		/// <summary>
		/// Assigns the label, button and list view fields, so any code that uses them depends on
		/// this method having run. The converter goes into Resources before any lookup, so
		/// FindStaticResource finds it locally.
		/// </summary>
		private void InitializeComponent()
		{
			ColumnNameConverter columnNameConverter = new ColumnNameConverter();
			this.Resources = new ResourceDictionary();
			this.Resources.Add("ColumnNameConverter", columnNameConverter);

			HVLayout hvLayout = new HVLayout
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Margin = new Thickness(0),
				Padding = new Thickness(0)
			};
			hvLayout.SetValue(HVLayout.SpacingProperty, 0d);

			// LEFT SIDE
			StackLayout leftLayout = new StackLayout
			{
				VerticalOptions = LayoutOptions.Fill,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Spacing = 0,
				Margin = new Thickness(0),
				Padding = new Thickness(0)
			};

			lblLeftItemsTitle = new Label
			{
				VerticalOptions = LayoutOptions.Start,
				HorizontalOptions = LayoutOptions.StartAndExpand,
				Text = "Items",
				Margin = new Thickness(5, 0, 5, 0)
			};
			lblLeftItemsTitle.Style = (Style)FindStaticResource("JA_ItemListSideHeader");
			leftLayout.Children.Add(lblLeftItemsTitle);

			// PAGING
			gPaging = CreateButtonGrid(LayoutOptions.Start, new Thickness(5, 0, 5, 0));
			butPageBackward = CreateButton("Prev", butPageBackward_Clicked, 0);
			gPaging.Children.Add(butPageBackward);
			butPageForward = CreateButton("Next", butPageForward_Clicked, 1);
			gPaging.Children.Add(butPageForward);
			leftLayout.Children.Add(gPaging);

			leftLayout.Children.Add(CreateColumnHeaders(columnNameConverter));

			// SEPARATOR
			BoxView leftSeparator = new BoxView
			{
				VerticalOptions = LayoutOptions.Start,
				HorizontalOptions = LayoutOptions.Fill
			};
			leftSeparator.Style = (Style)FindStaticResource("ListSeparatorStyle");
			leftLayout.Children.Add(leftSeparator);

			// LEFT LIST
			lvLeftItems = new JobListView
			{
				VerticalOptions = LayoutOptions.Fill,
				SeparatorVisibility = SeparatorVisibility.None,
				HasUnevenRows = true,
				Margin = new Thickness(0)
			};
			lvLeftItems.ItemTapped += lvLeftItems_ItemTapped;
			lvLeftItems.Style = (Style)FindStaticResource("JA_ListViewStyle");

			List<DataTemplate> leftTemplates = (List<DataTemplate>)lvLeftItems.GetValue(JobListView.DataTemplatesProperty);

			DataTemplate leftItemsTemplate1 = new DataTemplate();
			((IDataTemplate)leftItemsTemplate1).LoadTemplate = new LeftItemsTemplate1 { root = this, parentValues = new object[] { leftItemsTemplate1, lvLeftItems, leftLayout, hvLayout, this } }.LoadDataTemplate;
			leftTemplates.Add(leftItemsTemplate1);

			DataTemplate leftItemsTemplate2 = new DataTemplate();
			((IDataTemplate)leftItemsTemplate2).LoadTemplate = new LeftItemsTemplate2 { root = this, parentValues = new object[] { leftItemsTemplate2, lvLeftItems, leftLayout, hvLayout, this } }.LoadDataTemplate;
			leftTemplates.Add(leftItemsTemplate2);

			DataTemplate leftItemsTemplate3 = new DataTemplate();
			((IDataTemplate)leftItemsTemplate3).LoadTemplate = new LeftItemsTemplate3 { root = this, parentValues = new object[] { leftItemsTemplate3, lvLeftItems, leftLayout, hvLayout, this } }.LoadDataTemplate;
			leftTemplates.Add(leftItemsTemplate3);

			leftLayout.Children.Add(lvLeftItems);

			// LEFT BUTTONS
			Grid leftButtons = CreateButtonGrid(LayoutOptions.End, new Thickness(0));
			butLeftAddSingle = CreateButton("Add One", butLeftAddSingle_Clicked, 0);
			leftButtons.Children.Add(butLeftAddSingle);
			butLeftAddMultiple = CreateButton("Add Multiple", butLeftAddMultiple_Clicked, 1);
			leftButtons.Children.Add(butLeftAddMultiple);
			leftLayout.Children.Add(leftButtons);

			hvLayout.SetValue(HVLayout.LeftViewProperty, leftLayout);

			// RIGHT SIDE
			StackLayout rightLayout = new StackLayout
			{
				VerticalOptions = LayoutOptions.Fill,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Spacing = 0,
				Margin = new Thickness(0, 3, 0, 0),
				Padding = new Thickness(0)
			};

			Label lblRightItemsTitle = new Label
			{
				VerticalOptions = LayoutOptions.Start,
				HorizontalOptions = LayoutOptions.StartAndExpand,
				Text = "Selected Items",
				Margin = new Thickness(5, 0, 0, 0)
			};
			lblRightItemsTitle.Style = (Style)FindStaticResource("JA_ItemListSideHeader");
			rightLayout.Children.Add(lblRightItemsTitle);

			rightLayout.Children.Add(CreateColumnHeaders(columnNameConverter));

			// SEPARATOR
			BoxView rightSeparator = new BoxView
			{
				VerticalOptions = LayoutOptions.Start,
				HorizontalOptions = LayoutOptions.Fill
			};
			rightSeparator.SetDynamicResource(VisualElement.StyleProperty, "ListSeparatorStyle");
			rightLayout.Children.Add(rightSeparator);

			// RIGHT LIST
			lvRightItems = new JobListView
			{
				VerticalOptions = LayoutOptions.Fill,
				SeparatorVisibility = SeparatorVisibility.None,
				HasUnevenRows = true,
				Margin = new Thickness(0)
			};
			lvRightItems.ItemTapped += lvRightItems_ItemTapped;
			lvRightItems.Style = (Style)FindStaticResource("JA_ListViewStyle");

			List<DataTemplate> rightTemplates = (List<DataTemplate>)lvRightItems.GetValue(JobListView.DataTemplatesProperty);

			DataTemplate rightItemsTemplate1 = new DataTemplate();
			((IDataTemplate)rightItemsTemplate1).LoadTemplate = new RightItemsTemplate1 { root = this, parentValues = new object[] { rightItemsTemplate1, lvRightItems, rightLayout, hvLayout, this } }.LoadDataTemplate;
			rightTemplates.Add(rightItemsTemplate1);

			DataTemplate rightItemsTemplate2 = new DataTemplate();
			((IDataTemplate)rightItemsTemplate2).LoadTemplate = new RightItemsTemplate2 { root = this, parentValues = new object[] { rightItemsTemplate2, lvRightItems, rightLayout, hvLayout, this } }.LoadDataTemplate;
			rightTemplates.Add(rightItemsTemplate2);

			DataTemplate rightItemsTemplate3 = new DataTemplate();
			((IDataTemplate)rightItemsTemplate3).LoadTemplate = new RightItemsTemplate3 { root = this, parentValues = new object[] { rightItemsTemplate3, lvRightItems, rightLayout, hvLayout, this } }.LoadDataTemplate;
			rightTemplates.Add(rightItemsTemplate3);

			rightLayout.Children.Add(lvRightItems);

			// RIGHT BUTTONS
			Grid rightButtons = CreateButtonGrid(LayoutOptions.End, new Thickness(0));
			butRightRemoveSingle = CreateButton("Remove One", butRightRemoveSingle_Clicked, 0);
			rightButtons.Children.Add(butRightRemoveSingle);
			butRightRemoveMultiple = CreateButton("Remove Multiple", butRightRemoveMultiple_Clicked, 1);
			rightButtons.Children.Add(butRightRemoveMultiple);
			rightLayout.Children.Add(rightButtons);

			hvLayout.SetValue(HVLayout.RightViewProperty, rightLayout);

			this.Content = hvLayout;
		}

		private Grid CreateButtonGrid(LayoutOptions verticalOptions, Thickness margin)
		{
			return new Grid
			{
				VerticalOptions = verticalOptions,
				HorizontalOptions = LayoutOptions.Fill,
				RowSpacing = 0,
				ColumnSpacing = 3,
				Margin = margin,
				Padding = new Thickness(0),
				RowDefinitions = { new RowDefinition { Height = GridLength.Auto } },
				ColumnDefinitions =
				{
					new ColumnDefinition { Width = GridLength.Star },
					new ColumnDefinition { Width = GridLength.Star }
				}
			};
		}

		private Button CreateButton(string text, EventHandler clicked, int column)
		{
			// Every button starts disabled and stays inert until other code sets IsEnabled.
			Button button = new Button
			{
				Text = text,
				IsEnabled = false,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand
			};
			button.Clicked += clicked;
			// A dynamic resource means the height follows later changes to BodyButtonsHeight.
			button.SetDynamicResource(VisualElement.HeightRequestProperty, "BodyButtonsHeight");
			Grid.SetRow(button, 0);
			Grid.SetColumn(button, column);
			return button;
		}

		/// <summary>
		/// The quantity column is sized to its content, and the other four columns split the
		/// remaining width equally.
		/// </summary>
		private Grid CreateColumnHeaders(IValueConverter columnNameConverter)
		{
			Grid grdHeader = new Grid
			{
				VerticalOptions = LayoutOptions.Start,
				HorizontalOptions = LayoutOptions.Fill,
				RowSpacing = 0,
				ColumnSpacing = 3,
				Margin = new Thickness(0),
				Padding = new Thickness(0),
				RowDefinitions = { new RowDefinition { Height = new GridLength(32) } },
				ColumnDefinitions =
				{
					new ColumnDefinition { Width = GridLength.Auto },
					new ColumnDefinition { Width = GridLength.Star },
					new ColumnDefinition { Width = GridLength.Star },
					new ColumnDefinition { Width = GridLength.Star },
					new ColumnDefinition { Width = GridLength.Star }
				}
			};

			// COLUMN 1
			Label lblColumn1 = CreateColumnHeader(columnNameConverter, "Qty", 0);
			lblColumn1.SetDynamicResource(VisualElement.WidthRequestProperty, "JobSelectorQtyWidth");
			lblColumn1.Margin = new Thickness(5, 0, 0, 0);
			grdHeader.Children.Add(lblColumn1);

			// COLUMN 2
			grdHeader.Children.Add(CreateColumnHeader(columnNameConverter, "Mark", 1));

			// COLUMN 3
			grdHeader.Children.Add(CreateColumnHeader(columnNameConverter, "Bundle", 2));

			// COLUMN 4
			grdHeader.Children.Add(CreateColumnHeader(columnNameConverter, "Contract", 3));

			// COLUMN 5
			Label lblColumn5 = CreateColumnHeader(columnNameConverter, "Process", 4);
			lblColumn5.Margin = new Thickness(0, 0, 5, 0);
			grdHeader.Children.Add(lblColumn5);

			return grdHeader;
		}

		private Label CreateColumnHeader(IValueConverter columnNameConverter, string columnName, int column)
		{
			Label lblColumn = new Label
			{
				HorizontalOptions = LayoutOptions.Fill
			};
			// The "." path passes the label's whole BindingContext to the converter, with the
			// column name as parameter, so the text shown comes from the converter.
			lblColumn.SetBinding(Label.TextProperty, new Binding(".", converter: columnNameConverter, converterParameter: columnName));
			Grid.SetRow(lblColumn, 0);
			Grid.SetColumn(lblColumn, column);
			lblColumn.Style = (Style)FindStaticResource("JA_ListColumnStyle");
			return lblColumn;
		}

		private object FindStaticResource(string key)
		{
			if (this.Resources != null && this.Resources.TryGetValue(key, out object value))
				return value;

			// If the key is in neither dictionary, this indexer throws instead of returning null.
			return Application.Current.Resources[key];
		}
		#endregion --- INITIALIZATION ---
	}
}
