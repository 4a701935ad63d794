/*
 * Lets the employee edit notes on a set of jobs and then finish, stop or cancel them. Init copies
 * the jobs and the action from InitData. Save uploads the notes for every job, runs the chosen
 * action on the same jobs over one WebService instance, and pops with ResponseData(true), which
 * makes CurrentJobListViewModel reload its list. Cancel pops without data, so the list page keeps
 * its selection and nothing is sent.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using lansavik.WorkshopAssistant.Database.Models;
using lansavik.WorkshopAssistant.Managers;
using lansavik.WorkshopAssistant.Server;
using lansavik.WorkshopAssistant.Views.JobAssistant;
using Xamarin.Forms;

namespace lansavik.WorkshopAssistant.ViewModels.JobAssistant
{
    public class EditJobNotesViewModel : BaseViewModel
    {
        private Employee m_eCurrentEmployee;
        private ObservableCollection<Job> m_ocJobs;
        private ActionEnum m_aeAction;

        public Employee CurrentEmployee
        {
            get { return m_eCurrentEmployee; }
            private set
            {
                m_eCurrentEmployee = value;
                NotifyPropertyChanged();
            }
        }

        public ObservableCollection<Job> Jobs
        {
            get { return m_ocJobs; }
            set
            {
                m_ocJobs = value;
                NotifyPropertyChanged();
            }
        }

        public ActionEnum Action
        {
            get { return m_aeAction; }
            // SetValue reports whether the value changed. Only then is AcceptText announced, since
            // it is derived from Action.
            set { if (SetValue(ref m_aeAction, value)) NotifyPropertyChanged("AcceptText"); }
        }

        public string AcceptText
        {
            get
            {
                switch (Action)
                {
                    case ActionEnum.Finish:
                        return "Finish Jobs";
                    case ActionEnum.Stop:
                        return "Stop Jobs";
                    case ActionEnum.Cancel:
                        return "Cancel Jobs";
                }

                // Reached only for a value outside the three named members, such as a cast
                // integer.
                return "Invalid Action";
            }
        }

        public Command SaveCommand { get; }
        public Command CancelCommand { get; }

        public EditJobNotesViewModel()
        {
            SaveCommand = new Command(DoSaveCommand, CanDoSaveCommand);
            CancelCommand = new Command(DoCancelCommand);
        }

        protected override void Init(object initData)
        {
            if (initData is InitData id)
            {
                CurrentEmployee = id.Employee;
                // Jobs is a new collection filled from the passed list, so adding or removing
                // items here does not change the caller's list.
                Jobs = new ObservableCollection<Job>(id.Jobs);
                Action = id.Action;
            }
        }

        protected override async void OnScreenTimeout()
        {
            await this.PopToPage<EmployeeListView>(null);
        }

        #region command methods
        /* Save Command */
        private async void DoSaveCommand()
        {
            // The loading state is set before the try and ended only in the catch. On success the
            // page is popped without calling SetLoadingComplete.
            SetLoadingRunning("Saving Job Notes...");
            try
            {
                using (WebService wsService = await WebService.Create())
                {
                    // Notes are saved before the action runs. If the notes call throws, no action
                    // is sent. If the action call throws, the notes stay saved while the page
                    // stays open with an alert.
                    await wsService.JobsUpdateNotes(Job.SaveForWebService(m_ocJobs));
                    switch (Action)
                    {
                        case ActionEnum.Finish:
                            SetLoadingRunning("Finishing Jobs...");
                            await wsService.JobsFinish(m_eCurrentEmployee.ID, Job.SaveForWebService(m_ocJobs));
                            await PopPage(new ResponseData(true));
                            break;
                        case ActionEnum.Stop:
                            SetLoadingRunning("Stopping Jobs...");
                            await wsService.JobsStop(m_eCurrentEmployee.ID, Job.SaveForWebService(m_ocJobs));
                            await PopPage(new ResponseData(true));
                            break;
                        case ActionEnum.Cancel:
                            SetLoadingRunning("Cancelling Jobs...");
                            await wsService.JobsCancel(m_eCurrentEmployee.ID, Job.SaveForWebService(m_ocJobs));
                            await PopPage(new ResponseData(true));
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", ex.Message, "OK");
                SetLoadingComplete();
            }
        }
        /// <summary>
        /// Finish needs the AllowFinish setting; Stop and Cancel are always allowed.
        /// </summary>
        private bool CanDoSaveCommand() { return Action != ActionEnum.Finish || Settings.JobAssistant_AllowFinish; }

        /* Cancel Command */
        private async void DoCancelCommand()
        {
            await this.PopPage();
        }
        #endregion

        #region init data
        public class InitData
        {
            public Employee Employee;
            public List<Job> Jobs;
            public ActionEnum Action;

            public InitData(Employee eEmployee, List<Job> lstJobs, ActionEnum aeAction)
            {
                Employee = eEmployee;
                Jobs = lstJobs;
                Action = aeAction;
            }
        }
        #endregion

        #region return data
        /// <summary>
        /// Returned to the page below when the action succeeds; this class only ever constructs it
        /// with true.
        /// </summary>
        public class ResponseData
        {
            public bool Success;

            public ResponseData(bool blnSuccess)
            {
                Success = blnSuccess;
            }
        }
        #endregion

        #region Action enum
        public enum ActionEnum
        {
            Finish,
            Stop,
            Cancel
        }
        #endregion
    }
}
