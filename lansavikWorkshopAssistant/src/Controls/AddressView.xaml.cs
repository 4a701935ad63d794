/*
 * Shows an Address as a single line of text in the lblAddress label. Setting the Address bindable
 * property, by binding or by the setter, runs OnAddressChanged, which hands the new value to
 * RebindAddress. That method collects the non-empty address fields in a fixed order and joins
 * them, or shows a placeholder when none are filled.
 */
using lansavik.WorkshopAssistant.Database.Models;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lansavik.WorkshopAssistant.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddressView : ContentView
    {
        /// <summary>
        /// Registering OnAddressChanged here means the label text is rebuilt each time the property
        /// value changes.
        /// </summary>
        public static BindableProperty AddressProperty = BindableProperty.Create(nameof(Address), typeof(Address), typeof(AddressView),
            null, BindingMode.OneWay, null, OnAddressChanged);

        private static void OnAddressChanged(BindableObject bindable, object oldValue, object newValue)
        {
            (bindable as AddressView)?.RebindAddress(newValue as Address);
        }

        public Address Address
        {
            get { return (Address)GetValue(AddressProperty); }
            set { SetValue(AddressProperty, value); }
        }

        public AddressView()
        {
            InitializeComponent();
        }

        private void RebindAddress(Address aAddress)
        {
            List<string> lAddressParts = new List<string>();
            // A null address hides the label, but the code below still runs and sets its text to
            // "Empty address".
            lblAddress.IsVisible = aAddress != null;
            if (!string.IsNullOrEmpty(aAddress?.Name))
            {
                lAddressParts.Add(aAddress?.Name);
            }

            if (!string.IsNullOrEmpty(aAddress?.Line1))
            {
                lAddressParts.Add(aAddress?.Line1);
            }

            if (!string.IsNullOrEmpty(aAddress?.Line2))
            {
                lAddressParts.Add(aAddress?.Line2);
            }

            if (!string.IsNullOrEmpty(aAddress?.Line3))
            {
                lAddressParts.Add(aAddress?.Line3);
            }

            if (!string.IsNullOrEmpty(aAddress?.Line4))
            {
                lAddressParts.Add(aAddress?.Line4);
            }

            if (!string.IsNullOrEmpty(aAddress?.Postcode))
            {
                lAddressParts.Add(aAddress?.Postcode);
            }

            if (!string.IsNullOrEmpty(aAddress?.Country))
            {
                lAddressParts.Add(aAddress?.Country);
            }

            if (lAddressParts.Count == 0)
            {
                lblAddress.Text = "Empty address";
            }
            else
            {
                // Parts are joined by a comma and two spaces, e.g. Line1 "Mill Road" and Country
                // "UK" give "Mill Road,  UK".
                lblAddress.Text = string.Join(",  ", lAddressParts);
            }
        }
    }
}
