using System;
using System.Collections.Generic;
using Xamarin.Forms;

using lansavik.WorkshopAssistant.Server;
using lansavik.WorkshopAssistant.Database.Models;
using SyveTro.Enums;
using SyveTro.JsonModels;
using lansavik.WorkshopAssistant.Views.JobAssistant;

namespace lansavik.WorkshopAssistant.ViewModels.JobAssistant
{
    /// <summary>
    /// View model to the Search Entry page
    /// </summary>
    public class SearchEntryViewModel : BaseViewModel
    {
        #region InitData Class
        /// <summary>
        /// Initialize data for the search entry view
        /// </summary>
        public class InitData
        {
            /// <summary>
            /// The employee doing the job
            /// </summary>
            public Employee Employee;

            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="eEmployee">Current employee</param>
            public InitData(Employee eEmployee)
            {
                Employee = eEmployee;
            }
        }
        #endregion

        #region Private Variables

        /// <summary>
        /// The current employee
        /// </summary>
        private Employee m_eCurrentEmployee;

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets and sets the current employee
        /// </summary>
        public Employee CurrentEmployee
        {
            get => m_eCurrentEmployee;
            private set
            {
                m_eCurrentEmployee = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Gets the marks
        /// </summary>
        public string Marks { get; set; } = string.Empty;

        /// <summary>
        /// Gets the mark items
        /// </summary>
        public string MarkItems { get; set; } = string.Empty;

        /// <summary>
        /// Gets the contracts
        /// </summary>
        public string Contracts { get; set; } = string.Empty;

        /// <summary>
        /// Gets the work orders
        /// </summary>
        public string WorkOrders { get; set; } = string.Empty;

        /// <summary>
        /// Gets the cutting plans
        /// </summary>
        public string CuttingPlans { get; set; } = string.Empty;

        /// <summary>
        /// Gets the bundles
        /// </summary>
        public string Bundles { get; set; } = string.Empty;

        /// <summary>
        /// Gets the search command
        /// </summary>
        public Command SearchCommand { get; }

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public SearchEntryViewModel()
        {
            // Create commands
            SearchCommand = new Command(DoSearch, () => true);
        }

        #endregion

        #region Initialize

        /// <summary>
        /// Initialize the data for this instance
        /// </summary>
        protected override void Init(object initData)
        {
            switch (initData)
            {
                case InitData pdata:
                    CurrentEmployee = pdata.Employee;
                    break;
            }
        }
        #endregion

        #region Screen Timeout

        /// <summary>
        /// Action to perform when the screen has timed out
        /// </summary>
        protected override async void OnScreenTimeout()
        {
            await PopToPage<EmployeeListView>();
        }

        #endregion

        #region Commands

        /// <summary>
        /// Search handler
        /// </summary>
        private async void DoSearch()
        {
            // The search terms are passed back to the previous page as the pop result, not sent to
            // the server here.
            JobSearchParams payload = new()
            {
                SearchMode = JobSearchMode.MatchAll
            };

            // Each field is a comma separated list; an empty field adds nothing to its list.
            payload.Marks.AddRange(Split(Marks));
            payload.MarkItems.AddRange(Split(MarkItems));
            payload.Contracts.AddRange(Split(Contracts));
            payload.WorkOrders.AddRange(Split(WorkOrders));
            payload.CuttingPlans.AddRange(Split(CuttingPlans));
            payload.Bundles.AddRange(Split(Bundles));

            // The payload goes to the page below as the pop result, so that page has to handle a
            // JobSearchParams result.
            await PopPage(payload);
        }

        /// <summary>
        /// Split a free search request into elements
        /// </summary>
        private List<string> Split(string strSource)
        {
            List<string> lstResult = new();

            // Empty parts are dropped before trimming, so a whitespace-only part such as " " in
            // "A, ,B" still becomes an empty string. For example, "A, B,,C " gives "A", "B", "C".
            foreach (string strElement in strSource.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                lstResult.Add(strElement.Trim());
            }

            return lstResult;
        }
        #endregion
    }
}
