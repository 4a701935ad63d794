// Stand-in for the Xamarin.CommunityToolkit package, which NuGet does not serve here: the
// LifecycleEffect whose Loaded event the wedge scanner page uses. The platform renderer that
// would raise Loaded is the phone's, so the phone calls RaiseLoaded when the element is shown.
using System;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.Effects
{
    public class LifecycleEffect : RoutingEffect
    {
        public LifecycleEffect()
            : base("Xamarin.CommunityToolkit.LifecycleEffect")
        {
        }

        public event EventHandler Loaded;

        public void RaiseLoaded(VisualElement element)
        {
            Loaded?.Invoke(element, EventArgs.Empty);
        }
    }
}
