/*
 * Backs the loadings list screen, filtered by name, employee and trailer. The collection wraps
 * Database.Loadings and uses a predicate, set in the constructor, that reads the three filter
 * fields, and each filter setter calls ReapplyFilter. The employee and trailer pickers start with
 * an All entry followed by database entries sorted by name. Picking a row opens the action page
 * for that loading, New opens the header page in create mode, and Delete flags the loading and
 * syncs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using lansavik.WorkshopAssistant.Database;
using lansavik.WorkshopAssistant.Database.Models;
using lansavik.WorkshopAssistant.Helpers;
using lansavik.WorkshopAssistant.Server;
using lansavik.WorkshopAssistant.Views.Loading;
using Xamarin.Forms;

namespace lansavik.WorkshopAssistant.ViewModels.Loading
{
    public class LoadingListViewModel : BaseViewModel
    {
        Employee m_eFilterEmployee = null;
        Trailer m_tFilterTrailer = null;
        string m_strFilterName = null;

        /// <summary>
        /// This field initializer runs before the constructor body, so the collection exists
        /// without a filter until the constructor assigns Filter.
        /// </summary>
        private LoadingListObservableCollection m_oc = new LoadingListObservableCollection(Database.Database.Loadings);
        public LoadingListObservableCollection Loadings => m_oc;

        public ObservableCollection<Employee> Employees { get; }
        public ObservableCollection<Trailer> Trailers { get; }

        public Employee FilterEmployee
        {
            get => m_eFilterEmployee;
            set
            {
                // This setter re-filters on every assignment, including the same value, and raises
                // no change notification. The same is true of FilterTrailer.
                m_eFilterEmployee = value;
                m_oc.ReapplyFilter();
            }
        }

        public Trailer FilterTrailer
        {
            get => m_tFilterTrailer;
            set
            {
                m_tFilterTrailer = value;
                m_oc.ReapplyFilter();
            }
        }

        public string FilterName
        {
            get => m_strFilterName;
            set
            {
                if(SetValue<string>(ref m_strFilterName, value))
                {
                    m_oc.ReapplyFilter();
                }
            }
        }

        public Database.Models.Loading SelectedLoading {
            // The getter returns null, so the list never shows a stored selection. The setter's
            // notification makes the bound view read that null back after the edit page is opened.
            get => null;
            set
            {
                if(value != null)
                {
                    EditLoading.Execute(value);
                    NotifyPropertyChanged(nameof(SelectedLoading));
                }
            }
        }

        public Command<string> FilterNamesCommand { get; }
        public Command NewLoading { get; }
        public Command<Database.Models.Loading> EditLoading { get; }
        public Command<Database.Models.Loading> DeleteLoading { get; }

        public LoadingListViewModel()
        {
            Employees = new ObservableCollection<Employee>(LoadEmployees());
            Trailers = new ObservableCollection<Trailer>(LoadTrailers());

            FilterNamesCommand = new Command<string>(DoFilterNames);
            NewLoading = new Command(DoNewLoading);
            EditLoading = new Command<Database.Models.Loading>(DoEditLoading);
            DeleteLoading = new Command<Database.Models.Loading>(DoDeleteLoading);

            // Each check is skipped when its filter is unset. The name test is a case-sensitive
            // substring match: "Tr" keeps "Trailer run" but drops "trip". An employee or trailer
            // whose ID is -1 disables its check, the same as null.
            m_oc.Filter = (d) => 
            {
                // Check name
                if (!string.IsNullOrEmpty(m_strFilterName) && !d.Name.Contains(m_strFilterName)) return false;

                // Check employee
                if (m_eFilterEmployee != null && m_eFilterEmployee.ID != -1 && !Object.Equals(d.EmployeeID, m_eFilterEmployee?.ID)) return false;

                // Check trailer
                if (m_tFilterTrailer != null && m_tFilterTrailer.ID != -1 && !Object.Equals(d.TrailerID, m_tFilterTrailer?.ID)) return false;

                return true;
            };

            // Each assignment runs ReapplyFilter, so the list is filtered by the time construction
            // ends.
            FilterEmployee = Employee.All;
            FilterTrailer = Trailer.All;
        }

        protected override void Init(object initData)
        {
            base.Init(initData);
        }

        private void DoFilterNames(string strSearchString)
        {
            FilterName = strSearchString;
        }

        private async void DoNewLoading()
        {
            // Null init data puts LoadingCreateEditHeaderViewModel.Init into create mode.
            await PushPage<LoadingCreateEditHeaderView>(null);
        }

        private async void DoEditLoading(Database.Models.Loading lLoading)
        {
            await PushPage<LoadingActionView>(lLoading);
        }

        private async void DoDeleteLoading(Database.Models.Loading lLoading)
        {
            try
            {
                if(await DisplayAlert("Delete Loading", "Are you sure you want to delete this load activity?", "Yes, delete it", "No, keep it"))
                {
                    // The loading is flagged and saved here, not removed from Database.Loadings.
                    lLoading.Deleted = true;
                    lLoading.Save();
                    SyncManager.TriggerSync(SyncManager.SyncComponents.Loadings);
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", "There was an error deleting the load activity.\n\n" + ex.Message, "Ok");
            }
        }

        private List<Employee> LoadEmployees()
        {
            var list = new List<Employee>();

            // Employee.All goes first so it heads the picker, followed by database employees
            // ordered by Name. LoadTrailers does the same for trailers.
            list.Add(Employee.All);

            foreach(Employee e in Database.Database.Employees.Cast<Employee>().OrderBy(e => e.Name))
            {
                list.Add(e);
            }

            return list;
        }

        private List<Trailer> LoadTrailers()
        {
            var list = new List<Trailer>();

            list.Add(Trailer.All);

            foreach (Trailer t in Database.Database.Trailers.Cast<Trailer>().OrderBy(t => t.Name))
            {
                list.Add(t);
            }

            return list;
        }
    }
}
