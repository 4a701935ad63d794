/*
 * Builds the visual tree of a template that shows the templated page's content with a loading
 * overlay drawn over it. LoadDataTemplate stacks a full-size ContentPresenter and a full-size
 * overlay grid in a RelativeLayout. The overlay's visibility and message come from the templated
 * parent's BindingContext through TemplateBinding. Its light and dark background colours are
 * looked up through FindResource, which searches parentValues before the application resources.
 */
namespace lansavik.WorkshopAssistant.Themes
{
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    public partial class BaseTheme : ResourceDictionary
    {
        private sealed partial class LoadingTemplate
        {
            /// <summary>
            /// Searched in array order and the first match wins; entries that are neither a
            /// ResourceDictionary nor a VisualElement are skipped.
            /// </summary>
            internal object[] parentValues;

            internal BaseTheme root;

            /// <summary>
            /// Each call builds a fresh tree, so no element is shared between pages that use the
            /// template.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var layout = new RelativeLayout
                {
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Fill
                };

                var contentLayout = new StackLayout
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                contentLayout.Children.Add(new ContentPresenter
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                });
                // Position (0,0) plus the parent's width and height make the content fill the
                // whole layout.
                layout.Children.Add(contentLayout,
                    Constraint.Constant(0),
                    Constraint.Constant(0),
                    Constraint.RelativeToParent(parent => parent.Width),
                    Constraint.RelativeToParent(parent => parent.Height));

                var overlay = new Grid();
                // Both colours are resolved once, when the template is built; a key found nowhere
                // passes null for that theme.
                overlay.SetOnAppTheme<object>(VisualElement.BackgroundColorProperty,
                    FindResource("Light_OverlayBackgroundColor"),
                    FindResource("Dark_OverlayBackgroundColor"));
                // The path goes through BindingContext because TemplateBinding resolves against
                // the templated parent itself, not its view model.
                overlay.SetBinding(VisualElement.IsVisibleProperty, new TemplateBinding("BindingContext.LoadingIsVisible"));
                // The two star rows share the leftover height equally, so the label, indicator and
                // spacer block sits near the middle; with 800 height and a 40-high label, fixed
                // rows take 232 and each star row gets 284.
                overlay.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                overlay.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                overlay.RowDefinitions.Add(new RowDefinition { Height = new GridLength(64) });
                overlay.RowDefinitions.Add(new RowDefinition { Height = new GridLength(128) });
                overlay.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                overlay.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                var loadingLabel = new Label
                {
                    IsVisible = true,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
                };
                loadingLabel.SetBinding(Label.TextProperty, new TemplateBinding("BindingContext.LoadingText"));
                Grid.SetRow(loadingLabel, 1);
                Grid.SetColumn(loadingLabel, 0);
                overlay.Children.Add(loadingLabel);

                // A 32×32 request scaled by 2 draws at about 64, matching the 64-high row it
                // occupies.
                var loadingIndicator = new ActivityIndicator
                {
                    IsVisible = true,
                    IsRunning = true,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HeightRequest = 32,
                    WidthRequest = 32,
                    Scale = 2
                };
                Grid.SetRow(loadingIndicator, 2);
                Grid.SetColumn(loadingIndicator, 0);
                overlay.Children.Add(loadingIndicator);

                // Added after the content, so it is drawn on top of it while visible.
                layout.Children.Add(overlay,
                    Constraint.Constant(0),
                    Constraint.Constant(0),
                    Constraint.RelativeToParent(parent => parent.Width),
                    Constraint.RelativeToParent(parent => parent.Height));

                return layout;
            }

            /// <summary>
            /// Returns the first value stored under the key, searching each parent dictionary or
            /// element's resources before the current application's resources.
            /// </summary>
            private object FindResource(string key)
            {
                object value;
                if (parentValues != null)
                {
                    foreach (var parent in parentValues)
                    {
                        if (parent is ResourceDictionary dictionary && dictionary.TryGetValue(key, out value))
                            return value;
                        if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out value))
                            return value;
                    }
                }

                // Stays null when there is no current application, no application resources or no
                // matching key.
                object applicationValue = null;
                Application.Current?.Resources?.TryGetValue(key, out applicationValue);
                return applicationValue;
            }
        }
    }
}
