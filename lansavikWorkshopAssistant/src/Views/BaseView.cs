/*
 * Base page that gives each view a shared title bar and an optional control template, and forwards
 * appearing and disappearing to the bound view model when it is a BaseViewModel.
 */
using Xamarin.Forms;

namespace lansavik.WorkshopAssistant.Views
{
    public class BaseView : ContentPage
    {
        #region Constants

        /// <summary>
        /// Bindable so the title can be set from XAML or a binding; null until set.
        /// </summary>
        public static readonly BindableProperty ViewTitleProperty = BindableProperty.Create(nameof(ViewTitle), typeof(string), typeof(BaseView), null, BindingMode.OneWay);

        #endregion

        #region Properties

        public string ViewTitle
        {
            get { return (string)GetValue(ViewTitleProperty); }
            set { SetValue(ViewTitleProperty, value); }
        }

        #endregion

        #region Private Variables

        private Controls.TitleView m_tvTitleView;

        #endregion

        #region Constructor

        public BaseView() : base()
        {
            m_tvTitleView = new Controls.TitleView();
            // The page itself is the title view's binding context, so any bindings inside it
            // resolve against this page's properties.
            m_tvTitleView.BindingContext = this;
            NavigationPage.SetTitleView(this, m_tvTitleView);
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(this, true);

            // Applied only if the app resources define BaseViewContentTemplate; otherwise the page
            // keeps its default template.
            if (Application.Current.Resources.TryGetValue("BaseViewContentTemplate", out var resource))
            {
                this.ControlTemplate = (ControlTemplate)resource;
            }
        }

        #endregion

        protected override void OnAppearing()
        {
            base.OnAppearing();

            ViewModels.BaseViewModel model = BindingContext as ViewModels.BaseViewModel;
            if (model != null)
            {
                model.OnAppearing();
            }
        }

        protected override void OnDisappearing()
        {
            // The view model is notified before the base handler runs, the reverse of OnAppearing.
            ViewModels.BaseViewModel model = BindingContext as ViewModels.BaseViewModel;
            if (model != null)
            {
                model.OnDisappearing();
            }
            base.OnDisappearing();
        }
    }
}
