/*
 * Wraps a JobSelector as its content and forwards gesture recognizers, width request and padding
 * to it, dropping the value when the content is not a JobSelector. The constructor builds a
 * per-item row template: a five-column grid of labels bound to an item's quantity, mark, bundle,
 * contract and process names, with a one-unit separator line underneath. Each row's style is bound
 * to the item's CurrentStyle.
 */
namespace lansavik.WorkshopAssistant.Controls
{
	using System;

	using Xamarin.Forms;
	using Xamarin.Forms.Xaml;

	[XamlCompilation(XamlCompilationOptions.Compile)]
	public class ItemSelector2 : ContentView
	{
		public event EventHandler<SelectionChangedEventArgs> SelectionChanged3;

		/// <summary>
		/// Setter only. It hides the base member, so assignments through this type reach the inner
		/// JobSelector rather than this view.
		/// </summary>
		public new object GestureRecognizers
		{
			set
			{
				var js = Content as JobSelector;
				if (js != null)
					js.GestureRecognizers = value;
			}
		}
		public new double WidthRequest
		{
			get
			{
				var js = Content as JobSelector;
				if (js != null)
					return js.WidthRequest;

				// Without a JobSelector, the getter falls back to the bindable property's default.
				// The type test guards the unboxing cast and yields 0.0 if the default is not a
				// double.
				return WidthRequestProperty.DefaultValue is double? ? (double)WidthRequestProperty.DefaultValue : 0.0;
			}
			set
			{
				var js = Content as JobSelector;
				if (js != null)
					js.WidthRequest = value;
			}
		}
		public float Padding
		{
			set
			{
				var js = Content as JobSelector;
				if (js != null)
					js.Padding = value;
			}
		}


		public ItemSelector2()
		{
			var itemTemplate =
					new DataTemplate(() =>
					{
						// A new cell and grid are made for every row the template creates.
						// Resource lookups below therefore run per row, so those keys must exist
						// in the application resources by then.
						var ViewCell = new MultiSelectViewCell();
						// Row 0 sizes to the labels and row 1 is exactly one unit for the
						// separator. Column 0 fits the quantity and columns 1 to 4 share the rest
						// equally. For example, 400 wide minus 40 for quantity gives 90 each.
						var LayoutRoot = new Grid
							{
								RowDefinitions =
									{
										new RowDefinition() { Height = GridLength.Auto },
										new RowDefinition() { Height = new GridLength(1.0d, GridUnitType.Absolute) },
									},
								ColumnDefinitions = { 
									new ColumnDefinition() { Width = GridLength.Auto },
									new ColumnDefinition() { Width = new GridLength(1.0d, GridUnitType.Star) },
									new ColumnDefinition() { Width = new GridLength(1.0d, GridUnitType.Star) },
									new ColumnDefinition() { Width = new GridLength(1.0d, GridUnitType.Star) },
									new ColumnDefinition() { Width = new GridLength(1.0d, GridUnitType.Star) }
								},
							};
						LayoutRoot.SetBinding(VisualElement.StyleProperty, new Binding("CurrentStyle"));
						var lblQuantity = new Label
												{
													Style = (Style)Application.Current.Resources["JA_ListViewItemStyleWrapped"],
													HorizontalOptions = LayoutOptions.Fill,
													Margin = new Thickness(5, 0, 0, 0)
												};
						// A dynamic resource, so changing JobSelectorQtyWidth resizes quantity
						// columns in rows already created.
						lblQuantity.SetDynamicResource(VisualElement.WidthRequestProperty, "JobSelectorQtyWidth");
						lblQuantity.SetBinding(Label.TextProperty, new Binding("Quantity"));
						Grid.SetRow(lblQuantity, 0);
						Grid.SetColumn(lblQuantity, 0);
						LayoutRoot.Children.Add(lblQuantity);
						var lblMarkName = new Label
						{
							HorizontalOptions = LayoutOptions.Fill,
							Style = (Style)Application.Current.Resources["JA_ListViewItemStyleWrapped"]
						};
						lblMarkName.SetBinding(Label.TextProperty, new Binding("MarkName"));
						Grid.SetRow(lblMarkName, 0);
						Grid.SetColumn(lblMarkName, 1);
						LayoutRoot.Children.Add(lblMarkName);
						var lblBundle = new Label
						{
							HorizontalOptions = LayoutOptions.Fill,
							Style = (Style)Application.Current.Resources["JA_ListViewItemStyleWrapped"]
						};
						lblBundle.SetBinding(Label.TextProperty, new Binding("Bundle"));
						Grid.SetRow(lblBundle, 0);
						Grid.SetColumn(lblBundle, 2);
						LayoutRoot.Children.Add(lblBundle);
						var lblGirderName = new Label
						{
							HorizontalOptions = LayoutOptions.Fill,
							Style = (Style)Application.Current.Resources["JA_ListViewItemStyleWrapped"]
						};
						lblGirderName.SetBinding(Label.TextProperty, new Binding("ContractName"));
						Grid.SetRow(lblGirderName, 0);
						Grid.SetColumn(lblGirderName, 3);
						LayoutRoot.Children.Add(lblGirderName);

						var lblProbNo = new Label
						{
							HorizontalOptions = LayoutOptions.Fill,
							Style = (Style)Application.Current.Resources["JA_ListViewItemStyleWrapped"],
							Margin = new Thickness(0, 0, 5, 0)
						};
						lblProbNo.SetBinding(Label.TextProperty, new Binding("ProcessName"));
						Grid.SetRow(lblProbNo, 0);
						Grid.SetColumn(lblProbNo, 4);
						LayoutRoot.Children.Add(lblProbNo);

						BoxView seperator = new BoxView()
						{
							HorizontalOptions = LayoutOptions.FillAndExpand,
							Style = (Style)Application.Current.Resources["ListSeparatorStyle"]
						};
						Grid.SetRow(seperator, 1);
						Grid.SetColumn(seperator, 0);
						// Spans all five columns so the separator crosses the whole row.
						Grid.SetColumnSpan(seperator, 5);
						LayoutRoot.Children.Add(seperator);
						ViewCell.View = LayoutRoot;
						return ViewCell;
					});
		}

		public new JobSelector Content
		{
			get
			{
				// Null when the base content is not a JobSelector, which the forwarding members
				// check before use.
				return base.Content as JobSelector;
			}
		}
	}
}
