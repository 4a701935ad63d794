/*
 * Shakes the page's layout side to side whenever a SettingsPasswordViewModel sends the
 * "ShakeScreen" message, listening only while the page is shown: OnAppearing subscribes and
 * OnDisappearing unsubscribes.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using lansavik.WorkshopAssistant.Models;
using lansavik.WorkshopAssistant.ViewModels;

namespace lansavik.WorkshopAssistant.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPasswordView : BaseView
    {
		public SettingsPasswordView ()
		{
			InitializeComponent ();
		}
		#region action methods
		private async void OnShakeScreenRequest(SettingsPasswordViewModel vmSender)
        {
            // Offsets alternate sides and shrink from 15 to 5, each taking 50 ms; awaiting each
            // move keeps the moves in order.
            await gLayout.TranslateTo(-15, 0, 50);
            await gLayout.TranslateTo(15, 0, 50);
            await gLayout.TranslateTo(-10, 0, 50);
            await gLayout.TranslateTo(10, 0, 50);
            await gLayout.TranslateTo(-5, 0, 50);
            await gLayout.TranslateTo(5, 0, 50);
            // The last move leaves the layout at 5, so this puts it back at rest.
            gLayout.TranslationX = 0;
        }
        #endregion

		#region inherited methods

		protected override void OnAppearing()
        {
            base.OnAppearing();
            MessagingCenter.Subscribe<SettingsPasswordViewModel>(this, "ShakeScreen", OnShakeScreenRequest);
        }

        protected override void OnDisappearing()
        {
            MessagingCenter.Unsubscribe<SettingsPasswordViewModel>(this, "ShakeScreen");
            base.OnDisappearing();
        }
        #endregion
    }
}
