// Stand-in for the Syncfusion.Xamarin.SfPdfViewer package, which NuGet does not serve here: the
// viewer's toolbar, holding which of its items are shown (every item is shown until hidden).
using System.Collections.Generic;

namespace Syncfusion.SfPdfViewer.XForms
{
    public class Toolbar
    {
        private readonly Dictionary<string, bool> m_dicVisibility = new Dictionary<string, bool>();

        public void SetToolbarItemVisibility(string itemName, bool visible)
        {
            m_dicVisibility[itemName] = visible;
        }

        public bool GetToolbarItemVisibility(string itemName)
        {
            return !m_dicVisibility.TryGetValue(itemName, out bool blnVisible) || blnVisible;
        }
    }
}
