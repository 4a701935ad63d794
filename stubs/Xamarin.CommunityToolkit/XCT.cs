// Stand-in for the Xamarin.CommunityToolkit package, which NuGet does not serve here: the
// initialiser the app calls. Nothing here needs the platform set up.
namespace Xamarin.CommunityToolkit.Helpers
{
    public static class XCT
    {
        public static void Init()
        {
        }
    }
}
