/*
 * Shows the jobs an employee has started and lets them finish, stop or cancel a selection of them.
 * The list comes from the web service's started-jobs call for the employee given in InitData. The
 * same reload runs after Refresh, after a direct finish, stop or cancel, and in ReverseInit when
 * the notes page reports success. When notes editing is on, the three actions hand the selection
 * to EditJobNotesView instead of calling the service, so the reload waits for that page's
 * ResponseData. Changes to SelectedJobs re-query the action commands, while setting
 * SelectedJobGroup re-queries only the documents command.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using lansavik.WorkshopAssistant.Database.Models;
using lansavik.WorkshopAssistant.Managers;
using lansavik.WorkshopAssistant.Server;
using lansavik.WorkshopAssistant.Views.DocumentViewer;
using lansavik.WorkshopAssistant.Views.JobAssistant;
using Xamarin.Forms;

namespace lansavik.WorkshopAssistant.ViewModels.JobAssistant
{
    public class CurrentJobListViewModel : BaseViewModel
    {
        /// <summary>
        /// Set from InitData in Init. Every web call below sends its ID, so the handlers assume
        /// Init has received an InitData.
        /// </summary>
        private Employee m_eCurrentEmployee;
        private ObservableCollection<Job> m_ocJobsSource;
        /// <summary>
        /// Backing field for SelectedJobGroup. Its setter raises no property change; it only
        /// re-queries DocumentsCommand.
        /// </summary>
        private JobGrouped m_jgSelectedJobGroup;

        public Employee CurrentEmployee
        {
            get { return m_eCurrentEmployee; }
            private set
            {
                m_eCurrentEmployee = value;
                NotifyPropertyChanged();
            }
        }

        public ObservableCollection<Job> JobsSource
        {
            get { return m_ocJobsSource; }
            private set
            {
                m_ocJobsSource = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Created with the object and never replaced, so the constructor's single
        /// CollectionChanged subscription covers it for its lifetime. The handlers empty it with
        /// Clear rather than assigning a new collection.
        /// </summary>
        public ObservableCollection<Job> SelectedJobs { get; } = new ObservableCollection<Job>();

        /// <summary>
        /// True once at least one job is selected, and Finish, Stop and Cancel depend on it. It
        /// raises no change of its own, so the command re-query in the CollectionChanged handler is
        /// what updates their enabled state.
        /// </summary>
        public bool JobsAreSelected { get { return SelectedJobs != null && SelectedJobs.Count > 0; } }

        public JobGrouped SelectedJobGroup
        {
            get { return m_jgSelectedJobGroup; }
            set
            {
                m_jgSelectedJobGroup = value;
                // CanDoDocuments tests this group for null, so the command must be re-queried on
                // every change, including a change back to null.
                DocumentsCommand.ChangeCanExecute();
            }
        }

        public Command FinishCommand { get; }
        public Command StopCommand { get; }
        public Command CancelCommand { get; }
        public Command NewCommand { get; }

        public Command DocumentsCommand { get; }
        public Command RefreshCommand { get; }

        public CurrentJobListViewModel()
        {
            // Subscribed before the commands are assigned. No event can fire in between, because
            // nothing adds to SelectedJobs during construction.
            SelectedJobs.CollectionChanged += m_ocSelectedJobs_CollectionChanged;

            FinishCommand = new Command(DoFinishCommand, CanDoFinishCommand);
            StopCommand = new Command(DoStopCommand, CanDoStopCommand);
            CancelCommand = new Command(DoCancelCommand, CanDoCancelCommand);
            NewCommand = new Command(DoNewCommand, CanDoNewCommand);
            DocumentsCommand = new Command(DoDocuments, CanDoDocuments);
            RefreshCommand = new Command(DoRefreshCommand, CanDoRefreshCommand);
        }

        /// <summary>
        /// Runs only for this class's InitData; any other object leaves the page empty. The list is
        /// cleared, the loading state is shown, and the list is filled from a service instance that
        /// the using block disposes. A failure leaves JobsSource null and shows the exception
        /// message, and finally always ends the loading state.
        /// </summary>
        protected override async void Init(object initData)
        {
            if (initData is InitData id)
            {
                CurrentEmployee = id.Employee;
                try
                {
                    JobsSource = null;
                    SetLoadingRunning("Loading Jobs...");
                    using (WebService wsService = await WebService.Create())
                        JobsSource = Job.LoadFromWebService(await wsService.JobsGetStarted(m_eCurrentEmployee.ID));
                }
                catch (Exception ex)
                {
                    await DisplayAlert("Error", ex.Message, "OK");
                }
                finally
                {
                    SetLoadingComplete();
                }
            }
        }

        /// <summary>
        /// Reached when a page pushed from here returns data. Only a successful
        /// EditJobNotesViewModel.ResponseData causes a reload; any other return leaves the list and
        /// selection as they were.
        /// </summary>
        protected override async void ReverseInit(object returnedData)
        {
            if (returnedData is EditJobNotesViewModel.ResponseData rd)
            {
                if (rd.Success)
                {
                    try
                    {
                        // The selected jobs were processed on the notes page, so the selection is
                        // dropped. Clear fires CollectionChanged, which disables Finish, Stop and
                        // Cancel before the reload.
                        SelectedJobs.Clear();
                        JobsSource = null;
                        SetLoadingRunning("Loading Jobs...");
                        using (WebService wsService = await WebService.Create())
                            JobsSource = Job.LoadFromWebService(await wsService.JobsGetStarted(m_eCurrentEmployee.ID));
                    }
                    catch (Exception ex)
                    {
                        await DisplayAlert("Error", ex.Message, "OK");
                    }
                    finally
                    {
                        SetLoadingComplete();
                    }
                }
            }
        }

        /// <summary>
        /// On timeout the navigation goes back to EmployeeListView with no data.
        /// </summary>
        protected override async void OnScreenTimeout()
        {
            await this.PopToPage<EmployeeListView>(null);
        }

        #region event methods
        /// <summary>
        /// Finish, Stop and Cancel each read JobsAreSelected in their CanExecute, so every add,
        /// remove or clear of the selection must re-query them.
        /// </summary>
        private void m_ocSelectedJobs_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            FinishCommand.ChangeCanExecute();
            StopCommand.ChangeCanExecute();
            CancelCommand.ChangeCanExecute();
            NewCommand.ChangeCanExecute();
        }
        #endregion

        #region command methods
        /* Finish Command */
        private async void DoFinishCommand()
        {
            // The licence check comes before either branch, so with an expired licence neither the
            // notes page nor the service is reached.
            if (LicenceManager.Licensing.LicenseState == Existco.Licensing.LicenseStatus.Expired)
            {
                await DisplayAlert("Error", "Could not process jobs - License expired", "OK");
                return;
            }

            try
            {
                // With notes editing on, no service call happens here: the notes page does the
                // finish and the reload follows in ReverseInit. The finally block still calls
                // SetLoadingComplete, although this branch set no loading state.
                if (Settings.JobAssistant_EnableNotesEditing)
                {
                    await this.PushPage<EditJobNotesView>(new EditJobNotesViewModel.InitData(m_eCurrentEmployee, SelectedJobs.ToList(), EditJobNotesViewModel.ActionEnum.Finish));
                }
                else
                {
                    SetLoadingRunning("Finishing Jobs...");
                    // The finish call, the selection clear and the reload run in this order. If
                    // the finish call throws, the selection and list stay untouched and only the
                    // alert shows. If the reload throws, the jobs are finished but JobsSource
                    // stays null until a refresh. Each step opens its own WebService, and the
                    // first is disposed before the second is created.
                    using (WebService wsService = await WebService.Create())
                        await wsService.JobsFinish(m_eCurrentEmployee.ID, Job.SaveForWebService(SelectedJobs));
                    SelectedJobs.Clear();
                    JobsSource = null;
                    SetLoadingRunning("Loading Jobs...");
                        using (WebService wsService = await WebService.Create())
                            JobsSource = Job.LoadFromWebService(await wsService.JobsGetStarted(m_eCurrentEmployee.ID));
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", ex.Message, "OK");
            }
            finally
            {
                SetLoadingComplete();
            }
        }
        /// <summary>
        /// Finish also needs the AllowFinish setting. That setting is only re-read when the command
        /// is re-queried, which here happens on selection changes.
        /// </summary>
        private bool CanDoFinishCommand() { return JobsAreSelected && Settings.JobAssistant_AllowFinish; }

        /* Stop Command */
        private async void DoStopCommand()
        {
            if (LicenceManager.Licensing.LicenseState == Existco.Licensing.LicenseStatus.Expired)
            {
                await DisplayAlert("Error", "Could not process jobs - License expired", "OK");
                return;
            }

            // Same flow as Finish, sending the selection to the stop call; Stop has no AllowFinish
            // gate.
            try
            {
                if (Settings.JobAssistant_EnableNotesEditing)
                {
                    await this.PushPage<EditJobNotesView>(new EditJobNotesViewModel.InitData(m_eCurrentEmployee, SelectedJobs.ToList(), EditJobNotesViewModel.ActionEnum.Stop));
                }
                else
                {
                    SetLoadingRunning( "Stopping Jobs...");
                    using (WebService wsService = await WebService.Create())
                        await wsService.JobsStop(m_eCurrentEmployee.ID, Job.SaveForWebService(SelectedJobs));
                    SelectedJobs.Clear();
                    JobsSource = null;
                    SetLoadingRunning("Loading Jobs...");
                    using (WebService wsService = await WebService.Create())
                        JobsSource = Job.LoadFromWebService(await wsService.JobsGetStarted(m_eCurrentEmployee.ID));
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", ex.Message, "OK");
            }
            finally
            {
                SetLoadingComplete();
            }
        }
        private bool CanDoStopCommand() { return JobsAreSelected; }

        /* Cancel Command */
        private async void DoCancelCommand()
        {

            if (LicenceManager.Licensing.LicenseState == Existco.Licensing.LicenseStatus.Expired)
            {
                await DisplayAlert("Error", "Could not process jobs - License expired", "OK");
                return;
            }

            // Same flow as Finish, with the cancel call and ActionEnum.Cancel.
            try
            {
                if (Settings.JobAssistant_EnableNotesEditing)
                {
                    await this.PushPage<EditJobNotesView>(new EditJobNotesViewModel.InitData(m_eCurrentEmployee, SelectedJobs.ToList(), EditJobNotesViewModel.ActionEnum.Cancel));
                }
                else
                {
                    SetLoadingRunning("Cancelling Jobs...");
                    using (WebService wsService = await WebService.Create())
                        await wsService.JobsCancel(m_eCurrentEmployee.ID, Job.SaveForWebService(SelectedJobs));
                    SelectedJobs.Clear();
                    JobsSource = null;
                    SetLoadingRunning("Loading Jobs...");
                    using (WebService wsService = await WebService.Create())
                        JobsSource = Job.LoadFromWebService(await wsService.JobsGetStarted(m_eCurrentEmployee.ID));
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", ex.Message, "OK");
            }
            finally
            {
                SetLoadingComplete();
            }
        }
        private bool CanDoCancelCommand() { return JobsAreSelected; }

        /* New Command */
        private async void DoNewCommand()
        {
            // The list is cleared before navigating. A JobSelectMethod other than the two handled
            // values navigates nowhere and leaves the page with an empty list.
            JobsSource = null;
            switch (Settings.JobAssistant_JobSelectMethod)
            {
                case SyveTro.Enums.JobSelectMethodEnum.Original:
                    await this.ReplacePage<ProcessListView>(new ProcessListViewModel.InitData(m_eCurrentEmployee));
                    break;
                case SyveTro.Enums.JobSelectMethodEnum.Filtered:
                    await this.ReplacePage<AdvancedSearchEntryView>(new AdvancedSearchEntryViewModel.InitData(m_eCurrentEmployee, false));
                    break;
            }
        }
        private bool CanDoNewCommand() { return true; }

        private async void DoDocuments()
        {
            // Passes the group's contract ID, phase ID and mark name to the document search, with
            // true as the last argument.
            if (SelectedJobGroup != null)
                await this.PushPage<DocumentSearchView>(new DocumentViewer.DocumentSearchViewModel.InitData(SelectedJobGroup.ContractID, SelectedJobGroup.PhaseID, SelectedJobGroup.MarkName, true));
        }

        /// <summary>
        /// Documents needs a selected job group, the drawing viewer licence and the server's
        /// DocumentViewer capability.
        /// </summary>
        private bool CanDoDocuments() { return SelectedJobGroup != null && LicenceManager.LicenseDrawingViewer && SyncManager.Capabilities.DocumentViewer; }

        /// <summary>
        /// Reloads the list like Init but does not clear SelectedJobs, so jobs selected before the
        /// refresh stay in it.
        /// </summary>
        private async void DoRefreshCommand()
        {
            try
            {
                JobsSource = null;
                SetLoadingRunning("Loading Jobs...");
                using (WebService wsService = await WebService.Create())
                    JobsSource = Job.LoadFromWebService(await wsService.JobsGetStarted(m_eCurrentEmployee.ID));
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", ex.Message, "OK");
            }
            finally
            {
                SetLoadingComplete();
            }
        }
        private bool CanDoRefreshCommand() { return true; }
        #endregion

        #region init data
        /// <summary>
        /// Carries the employee whose started jobs are listed; the employee actions page builds it.
        /// </summary>
        public class InitData
        {
            public Employee Employee;

            public InitData(Employee eEmployee)
            {
                Employee = eEmployee;
            }
        }
        #endregion
    }
}
