/*
 * Shows two labels naming the type of the page set as this view's binding context and the type of
 * that page's own binding context. They refresh on construction, on binding-context or parent
 * changes, and whenever the tracked page's binding context changes.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lansavik.WorkshopAssistant.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TitleView : ContentView
    {
        private Page m_pPage = null;
        public TitleView()
        {
            InitializeComponent();
            SetDebugData();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // Unsubscribing from the previous page first stops that page from still refreshing
            // these labels after the view's binding context moves on.
            if ( m_pPage != null )
            {
                m_pPage.BindingContextChanged -= m_pPage_BindingContextChanged;
                m_pPage = null;
            }

            m_pPage = BindingContext as Page;
            if ( m_pPage != null )
            {
                m_pPage.BindingContextChanged += m_pPage_BindingContextChanged;
            }

            SetDebugData();
        }

        private void m_pPage_BindingContextChanged( object sender, EventArgs e )
        {
            SetDebugData();
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();
            SetDebugData();
        }

        private void SetDebugData()
        {
            // The null-conditional chain shows "<null>" instead of throwing when there is no page
            // or the page has no binding context.
            lblView.Text = $"View={m_pPage?.GetType().Name??"<null>"}";
            lblViewModel.Text = $"ViewModel={m_pPage?.BindingContext?.GetType().Name??"<null>"}";
        }
    }
}
