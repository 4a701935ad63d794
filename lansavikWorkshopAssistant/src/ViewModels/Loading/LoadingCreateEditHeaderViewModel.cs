/*
 * Provides the screen state for creating a loading's header (name, employee, trailer) or editing
 * an existing one. Init chooses the mode: an existing Loading as init data means edit mode with
 * prefilled fields, and anything else means create mode. Save and Next are enabled only while both
 * an employee and a trailer are selected. Both commands go through SaveLoadingHeader. Save then
 * pops back to the list, while Next replaces this page with the items editor and passes it the
 * Loading.
 */
using System;
using System.Collections.ObjectModel;
using lansavik.WorkshopAssistant.Database;
using lansavik.WorkshopAssistant.Database.Models;
using lansavik.WorkshopAssistant.Helpers;
using lansavik.WorkshopAssistant.Server;
using lansavik.WorkshopAssistant.Views.Loading;
using Xamarin.Forms;

namespace lansavik.WorkshopAssistant.ViewModels.Loading
{
    public class LoadingCreateEditHeaderViewModel : BaseViewModel
    {
        string m_strName = string.Empty;
        string m_strViewTitle = null;
        bool m_blnIsNew = false;
        /// <summary>
        /// Stays null until Init receives an existing Loading or SaveLoadingHeader creates one, and
        /// SaveLoadingHeader uses that null to choose between create and update.
        /// </summary>
        Database.Models.Loading m_lLoading = null;
        Employee m_eSelectedEmployee = null;
        Trailer m_tSelectedTrailer = null;
        ObservableCollection<Employee> m_ocEmployees = null;

        public string ViewTitle
        {
            get => m_strViewTitle;
            private set => SetValue<string>(ref m_strViewTitle, value);
        }

        public bool IsNew
        {
            get => m_blnIsNew;
            private set => SetValue<bool>(ref m_blnIsNew, value);
        }

        public Database.Models.Loading Loading
        {
            get => m_lLoading;
            set => SetValueRef(ref m_lLoading, value);
        }

        public string Name
        {
            get => m_strName;
            set => SetValue<string>(ref m_strName, value);
        }

        public Employee SelectedEmployee
        {
            get => m_eSelectedEmployee;
            set
            {
                // The commands re-run CanDoNext only when SetValueRef returns true, so Save and
                // Next become enabled once both selections are set.
                if(SetValueRef(ref m_eSelectedEmployee, value))
                {
                    SaveCommand.ChangeCanExecute();
                    NextCommand.ChangeCanExecute();
                }
            }
        }

        public Trailer SelectedTrailer
        {
            get => m_tSelectedTrailer;
            set
            {
                if(SetValueRef(ref m_tSelectedTrailer, value))
                {
                    SaveCommand.ChangeCanExecute();
                    NextCommand.ChangeCanExecute();
                }
            }
        }

        /// <summary>
        /// Evaluated once per view model instance, when it is constructed.
        /// </summary>
        public ObservableCollection<Trailer> Trailers { get; } = DataTools.SortTrailers(Database.Database.Trailers);

        public ObservableCollection<Employee> Employees
        {
            get => m_ocEmployees;
            private set
            {
                m_ocEmployees = value;
                NotifyPropertyChanged(nameof(Employees));
            }
        }

        public Command CancelCommand { get; }
        public Command SaveCommand { get; }
        public Command NextCommand { get; }

        public LoadingCreateEditHeaderViewModel()
        {

            // The picker list is fetched, filtered and sorted once here, so employees added to the
            // database later do not appear until a new view model is created.
            Employees = DataTools.SortEmployees(DataTools.FilterEmployees(Database.Database.Employees));

            CancelCommand = new Command(DoCancel);
            // Save and Next share CanDoNext as their enable predicate.
            SaveCommand = new Command(DoSave, CanDoNext);
            NextCommand = new Command(DoNext, CanDoNext);
        }

        protected override void Init(object initData)
        {
            // Null or any object other than a Loading falls through to create mode, leaving
            // Loading null and both selections empty.
            if(initData is Database.Models.Loading lEditLoading)
            {
                ViewTitle = "Edit Load Event";
                IsNew = false;
                Loading = lEditLoading;
                Name = lEditLoading.Name;

                // Assigning through the properties also refreshes both commands, so an edited
                // loading whose employee and trailer both resolve opens with Save and Next
                // enabled.
                SelectedEmployee = Employee.GetByID(lEditLoading.EmployeeID);
                SelectedTrailer = Trailer.GetByID(lEditLoading.TrailerID);
            }
            else
            {
                ViewTitle = "Create Load Event";
                IsNew = true;
            }
        }

        private async void DoCancel()
        {
            await PopPage();
        }

        private async void DoSave()
        {
            try
            {
                // If saving throws, the exception skips sync and navigation, and the page stays
                // open behind the alert.
                SaveLoadingHeader();
                SyncManager.TriggerSync(SyncManager.SyncComponents.Loadings);
                await PopToPage<LoadingListView>();
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", "There was an error saving this load event.\n\n" + ex.Message, "OK");
            }
        }

        async void  DoNext()
        {
            try
            {
                SaveLoadingHeader();
                await ReplacePage<LoadingEditItemsView>(Loading);
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", "There was an error saving this load event.\n\n" + ex.Message, "OK");
            }
        }

        private bool CanDoNext()
        {
            // For example, an employee picked with no trailer returns false and disables both Save
            // and Next.
            return (SelectedEmployee != null && SelectedTrailer != null);
        }

        private void SaveLoadingHeader()
        {
            // On the first save in create mode, Loading is null and gets created here. After that
            // Loading is set, so a second save from the same page takes the update branch instead
            // of adding another record.
            if(Loading == null)
            {
                Loading = new Database.Models.Loading(Name, SelectedEmployee, SelectedTrailer);
                Loading.Uploaded = false;
                Database.Database.Loadings.Add(Loading);
                Loading.Save();
                SyncManager.TriggerSync(SyncManager.SyncComponents.Loadings);
            }
            else
            {
                Loading.Name = Name;
                // When nothing is selected, -1 is written. CanDoNext keeps both commands disabled
                // while either selection is null.
                Loading.EmployeeID = SelectedEmployee?.ID ?? -1;
                Loading.TrailerID = SelectedTrailer?.ID ?? -1;
                Loading.Uploaded = false;
                Loading.Save();
            }
        }
    }
}
