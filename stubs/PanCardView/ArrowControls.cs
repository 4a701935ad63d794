// Stand-in for the CardsView package (PanCardView), which NuGet does not serve here: the arrows
// inside a CoverFlowView. Tapping one moves the view one item back or forward.
using Xamarin.Forms;

namespace PanCardView.Controls
{
    public abstract class ArrowControl : ContentView
    {
        public static readonly BindableProperty ImageSourceProperty = BindableProperty.Create(nameof(ImageSource), typeof(ImageSource), typeof(ArrowControl), null);

        /// <summary>
        /// This arrow always stays visible; PanCardView's arrows hide at either end of a
        /// non-cyclical view, where tapping this one just does nothing.
        /// </summary>
        protected ArrowControl(int step, double x)
        {
            Image imgArrow = new Image();
            imgArrow.SetBinding(Image.SourceProperty, new Binding(nameof(ImageSource), source: this));
            Content = imgArrow;

            TapGestureRecognizer tgrTap = new TapGestureRecognizer();
            tgrTap.Tapped += (sender, e) => (Parent as CoverFlowView)?.Move(step);
            GestureRecognizers.Add(tgrTap);

            AbsoluteLayout.SetLayoutFlags(this, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutBounds(this, new Rectangle(x, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
        }

        public ImageSource ImageSource
        {
            get => (ImageSource)GetValue(ImageSourceProperty);
            set => SetValue(ImageSourceProperty, value);
        }
    }

    public class LeftArrowControl : ArrowControl
    {
        public LeftArrowControl()
            : base(-1, 0)
        {
        }
    }

    public class RightArrowControl : ArrowControl
    {
        public RightArrowControl()
            : base(1, 1)
        {
        }
    }
}
