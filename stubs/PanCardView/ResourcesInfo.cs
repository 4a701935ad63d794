// Stand-in for the CardsView package (PanCardView), which NuGet does not serve here: the black
// arrow images, drawn as font glyphs.
using Xamarin.Forms;

namespace PanCardView.Resources
{
    public static class ResourcesInfo
    {
        public static ImageSource BlackLeftArrowImageSource => new FontImageSource { Glyph = "\u2039", Color = Color.Black };

        public static ImageSource BlackRightArrowImageSource => new FontImageSource { Glyph = "\u203A", Color = Color.Black };
    }
}
