// Stand-in for the ZXing.Net.Mobile.Forms package, which NuGet does not serve here: the overlay
// shown over the scanner view, a three-row grid with the top and bottom texts and a flash button.
using System;
using Xamarin.Forms;

namespace ZXing.Net.Mobile.Forms
{
    public class ZXingDefaultOverlay : Grid
    {
        public static readonly BindableProperty TopTextProperty = BindableProperty.Create(nameof(TopText), typeof(string), typeof(ZXingDefaultOverlay), string.Empty);
        public static readonly BindableProperty BottomTextProperty = BindableProperty.Create(nameof(BottomText), typeof(string), typeof(ZXingDefaultOverlay), string.Empty);
        public static readonly BindableProperty ShowFlashButtonProperty = BindableProperty.Create(nameof(ShowFlashButton), typeof(bool), typeof(ZXingDefaultOverlay), false);

        public event EventHandler FlashButtonClicked;

        public ZXingDefaultOverlay()
        {
            RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            RowDefinitions.Add(new RowDefinition { Height = new GridLength(2, GridUnitType.Star) });
            RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            Label lblTop = new Label { HorizontalTextAlignment = TextAlignment.Center };
            lblTop.SetBinding(Label.TextProperty, new Binding(nameof(TopText), source: this));
            Children.Add(lblTop, 0, 0);

            Label lblBottom = new Label { HorizontalTextAlignment = TextAlignment.Center };
            lblBottom.SetBinding(Label.TextProperty, new Binding(nameof(BottomText), source: this));
            Children.Add(lblBottom, 0, 2);

            Button btnFlash = new Button { Text = "Flash", HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Start };
            btnFlash.SetBinding(IsVisibleProperty, new Binding(nameof(ShowFlashButton), source: this));
            btnFlash.Clicked += (sender, e) => FlashButtonClicked?.Invoke(btnFlash, e);
            Children.Add(btnFlash, 0, 0);
        }

        public string TopText
        {
            get => (string)GetValue(TopTextProperty);
            set => SetValue(TopTextProperty, value);
        }

        public string BottomText
        {
            get => (string)GetValue(BottomTextProperty);
            set => SetValue(BottomTextProperty, value);
        }

        public bool ShowFlashButton
        {
            get => (bool)GetValue(ShowFlashButtonProperty);
            set => SetValue(ShowFlashButtonProperty, value);
        }
    }
}
