// Stand-in for the CardsView package (PanCardView), which NuGet does not serve here: the cover-flow
// processor's settings. They only shape the animation, which the renderer would draw.
namespace PanCardView.Processors
{
    public class CoverFlowProcessor
    {
        public double ScaleFactor { get; set; }

        public double OpacityFactor { get; set; }
    }
}
