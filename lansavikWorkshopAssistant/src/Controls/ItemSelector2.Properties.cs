/*
 * Declares the bindable properties of a job selector view, so that XAML or code can bind its
 * source jobs, selected jobs, page size, selection mode and current process. Most flow one way
 * into the control and pass each change to a static callback, while HasSelectedItems and
 * LeftSelectedJobGroup flow outward to the bound source.
 */
using lansavik.WorkshopAssistant.Controls;
using lansavik.WorkshopAssistant.Database.Models;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lansavik.WorkshopAssistant.Controls
{
	public partial class ItemSelector2 : ContentView
	{
        // Expose a public BindableProperty to setup the data binding 
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create("ItemsSource", typeof(ObservableCollection<Job>), typeof(ItemSelector2), propertyChanged: OnItemsSourcePropertyChanged, defaultBindingMode: BindingMode.OneWay);
        /// <summary>
        /// Starts as null until a collection is bound.
        /// </summary>
        public static readonly BindableProperty SelectedItemsProperty = BindableProperty.Create("SelectedItems", typeof(ObservableCollection<Job>), typeof(ItemSelector2), default(ObservableCollection<Job>), BindingMode.OneWay, propertyChanged: OnSelectedItemsPropertyChanged);
        /// <summary>
        /// Falls back to 100 items per page when nothing is bound.
        /// </summary>
        public static readonly BindableProperty ItemsPerPageProperty = BindableProperty.Create("ItemsPerPage", typeof(int), typeof(ItemSelector2), 100, BindingMode.OneWay, propertyChanged: OnItemsPerPagePropertyChanged);
        public static readonly BindableProperty MultiSelectProperty = BindableProperty.Create("MultiSelect", typeof(bool), typeof(ItemSelector2), false, BindingMode.OneWay, propertyChanged: OnMultiSelectPropertyChanged);
        /// <summary>
        /// OneWayToSource writes values the control sets to the bound source and never reads source
        /// changes back, so no change callback is registered.
        /// </summary>
        public static readonly BindableProperty HasSelectedItemsProperty = BindableProperty.Create("HasSelectedItems", typeof(bool), typeof(ItemSelector2), false, BindingMode.OneWayToSource);
        public static readonly BindableProperty CurrentProcessProperty = BindableProperty.Create("CurrentProcess", typeof(Process), typeof(ItemSelector2), default(Process), BindingMode.OneWay, propertyChanged: OnCurrentProcessChanged);
        /// <summary>
        /// Also outward-only, starting as null.
        /// </summary>
        public static readonly BindableProperty LeftSelectedJobGroupProperty = BindableProperty.Create("LeftSelectedJobGroup", typeof(JobGrouped), typeof(ItemSelector2), default(JobGrouped), BindingMode.OneWayToSource);
    }
}
