/*
 * Holds the app's one NavigationPage and exposes its stack through static helpers. Init must run
 * first, since it creates the page that every other member uses. Only GetPageStack checks for a
 * missing page, returning an empty list; the others use it directly.
 */
using System.Threading.Tasks;
using System.Collections.Generic;
using Xamarin.Forms;
using lansavik.WorkshopAssistant.Views;

namespace lansavik.WorkshopAssistant.Helpers
{
    public class NavService
    {
        static NavigationPage ms_npNavPage;

        public static Page Init<T>() where T : BaseView, new()
        {
            T tRootPage = new T();
            tRootPage.Padding = new Thickness(0);

            // A later call replaces this page, and every helper then acts on the newest one.
            ms_npNavPage = new NavigationPage(tRootPage);
            NavigationPage.SetHasNavigationBar(tRootPage, true);

            return ms_npNavPage;
        }

        public static Task PushAsync(Page pPage) { return ms_npNavPage.PushAsync(pPage); }
        public static Task PopAsync() { return ms_npNavPage.PopAsync(); }
        public static Task PopToRootAsync() { return ms_npNavPage.PopToRootAsync(); } 

        public static void Remove(Page pPage) { ms_npNavPage.Navigation.RemovePage(pPage); }
        
        public static async Task PopToPage(Page pPage)
        {
            int intStopIndex = -1;

            // The top page is left out of the search, so passing the current page does nothing;
            // neither does a page that isn't on the stack.
            for(int i = 0; i < ms_npNavPage.Navigation.NavigationStack.Count - 1; ++i)
            {
                Page pCurrent = ms_npNavPage.Navigation.NavigationStack[i];

                if (pCurrent != null && pCurrent == pPage)
                {
                    intStopIndex = i + 1;
                    break;
                }
            }

            // Pages above the one just over the target are removed without animation, then that
            // last page is popped, so the user sees a single back transition. Example: with stack
            // A, B, C, D and target B, the stop index is 2; C is removed, leaving A, B, D, and the
            // pop shows B.
            if (intStopIndex >= 0)
            {
                while (ms_npNavPage.Navigation.NavigationStack.Count - 1 > intStopIndex)
                {
                    ms_npNavPage.Navigation.RemovePage(ms_npNavPage.Navigation.NavigationStack[intStopIndex]);
                }

                await ms_npNavPage.PopAsync();
            }
        }

        public static Page GetTop() 
        { 
            if (ms_npNavPage.Navigation.NavigationStack.Count >= 1)
            {
                return ms_npNavPage.Navigation.NavigationStack[ms_npNavPage.Navigation.NavigationStack.Count - 1];
            }

            return null;
        }

        public static List<Page> GetPageStack()
        {
            List<Page> lstPage = new List<Page>();

            if (ms_npNavPage != null && ms_npNavPage.Navigation != null && ms_npNavPage.Navigation.NavigationStack != null)
            {
                foreach (Page pPage in ms_npNavPage.Navigation.NavigationStack)
                {
                    lstPage.Add(pPage);
                }
            }

            return lstPage;
        }


        /// <summary>
        /// Gives the same result as GetTop.
        /// </summary>
        public static Page GetCurrentPage()
        {
            if (ms_npNavPage.Navigation.NavigationStack.Count >= 1)
            {
                return ms_npNavPage.Navigation.NavigationStack[ms_npNavPage.Navigation.NavigationStack.Count - 1];
            }

            return null;
        }

        public static Page GetPreviousPage()
        {
            // Needs at least two pages, otherwise returns null.
            if (ms_npNavPage.Navigation.NavigationStack.Count >= 2)
            {
                return ms_npNavPage.Navigation.NavigationStack[ms_npNavPage.Navigation.NavigationStack.Count - 2];
            }

            return null;
        }

        public static int GetPageStackSize()
        {
            return ms_npNavPage.Navigation.NavigationStack.Count;
        }
    }
}
