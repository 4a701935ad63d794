using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

using lansavik.WorkshopAssistant.Database;
using lansavik.WorkshopAssistant.Database.Models;
using lansavik.WorkshopAssistant.Helpers;
using lansavik.WorkshopAssistant.Server;
using SyveTro.Enums;
using SyveTro.JsonModels;
using SyveTro.Models;
using Contract = lansavik.WorkshopAssistant.Database.Models.Contract;
using Phase = lansavik.WorkshopAssistant.Database.Models.Phase;
using lansavik.WorkshopAssistant.Views.DocumentViewer;

namespace lansavik.WorkshopAssistant.ViewModels.DocumentViewer
{
    /// <summary>
    /// View model to the Document Search page
    /// </summary>
    public class DocumentSearchViewModel : BaseViewModel
    {
        #region InitData Class
        /// <summary>
        /// Initialize data for the document search view
        /// </summary>
        public class InitData
        {
            /// <summary>
            /// The contract identifier
            /// </summary>
            public int ContractID { get; }

            /// <summary>
            /// The phase identifier
            /// </summary>
            public int? PhaseID { get; }

            /// <summary>
            /// The name
            /// </summary>
            public string Name { get; }

            /// <summary>
            /// The full match
            /// </summary>
            public bool FullMatch { get;}

            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="intContractID">Contract identifier</param>
            /// <param name="intPhaseID">Phase identifier</param>
            /// <param name="strName">Name to search for</param>
            /// <param name="blnFullMatch">Whether the name must match fully</param>
            public InitData(int intContractID, int? intPhaseID, string strName, bool blnFullMatch)
            {
                ContractID = intContractID;
                PhaseID = intPhaseID;
                Name = strName;
                FullMatch = blnFullMatch;
            }
        }
        #endregion

        #region Private Variables

        /// <summary>
        /// The contracts
        /// </summary>
        private ObservableCollection<Contract> m_ocContracts;

        /// <summary>
        /// The phases
        /// </summary>
        private ObservableCollection<Phase> m_ocPhases;

        /// <summary>
        /// The documents
        /// </summary>
        private ObservableCollection<DocumentDetails> m_ocDocuments;

        /// <summary>
        /// The selected contract
        /// </summary>
        private Contract? m_cSelectedContract;

        /// <summary>
        /// The selected phase
        /// </summary>
        private Phase m_cSelectedPhase;

        /// <summary>
        /// The search name
        /// </summary>
        private string m_strSearchName;

        /// <summary>
        /// The full search toggle
        /// </summary>
        private bool m_blnFullMatch;

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the contracts
        /// </summary>
        public ObservableCollection<Contract> Contracts
        {
            get => m_ocContracts;
            set
            {
                m_ocContracts = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the phases
        /// </summary>
        public ObservableCollection<Phase> Phases
        {
            get => m_ocPhases;
            set
            {
                m_ocPhases = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the selected contract
        /// </summary>
        public Contract? SelectedContract
        {
            get => m_cSelectedContract;
            set
            {
                m_cSelectedContract = value;
                NotifyPropertyChanged();

                // Update the list of phases
                PopulatePhases();
            }
        }

        /// <summary>
        /// Gets or sets the selected phase
        /// </summary>
        public Phase SelectedPhase
        {
            get => m_cSelectedPhase;
            set
            {
                m_cSelectedPhase = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the search name
        /// </summary>
        public string SearchName
        {
            get => m_strSearchName;
            set => SetValue(ref m_strSearchName, value);
        }

        /// <summary>
        /// Gets the documents
        /// </summary>
        public ObservableCollection<DocumentDetails> Documents
        {
            get => m_ocDocuments;
            private set
            {
                m_ocDocuments = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the selected document
        /// </summary>
        public DocumentDetails? SelectedDocument
        {
            // The getter always returns null, so the list shows no lasting selection and picking
            // the same document again still fires the setter.
            get => null;
            set
            {
                if (value != null)
                {
                    // The setter opens the viewer page as soon as a document is picked.
                    DoDocumentSelected(value);
                }

                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Gets the search command
        /// </summary>
        public Command Search { get; }
        #endregion

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public DocumentSearchViewModel()
        {
            // Only contracts with at least one document are offered.
            Contracts = DataTools.SortContracts(DataTools.FilterContracts(Database.Database.Contracts, (c) => c.DocumentCount > 0));

            // Populate the phases list for the first contract
            PopulatePhases();

            // Create commands
            Search = new Command(DoSearch);
        }

        #endregion

        #region Initialize

        /// <summary>
        /// Initialize the data for this instance
        /// </summary>
        protected override void Init(object initData)
        {
            // Without InitData or a matching contract, nothing is preselected and no search runs.
            InitData idData = initData as InitData;
            if (idData != null)
            {
                Contract? cSelectedContract = null;
                Phase cSelectedPhase = Phase.All;

                // Find contract
                foreach (Contract cItem in Contracts)
                {
                    if (cItem.ID == idData.ContractID)
                    {
                        // The loop keeps going after a match, so if IDs repeat the last matching
                        // contract wins.
                        cSelectedContract = cItem;
                    }
                }

                if (cSelectedContract != null)
                {
                    // Set contract
                    SelectedContract = cSelectedContract;

                    // Set name
                    SearchName = idData.Name;
                    // The full match flag is stored only here, so a search started from the screen
                    // keeps the last value passed in, and the default is a partial match.
                    m_blnFullMatch = idData.FullMatch;

                    // Rebuild Phases
                    PopulatePhases();

                    // Set Phase
                    if (idData.PhaseID != null)
                    {
                        // A phase ID that is not under this contract leaves the phase set to All.
                        foreach (Phase pItem in Phases)
                        {
                            if (pItem.ID == idData.PhaseID.Value)
                            {
                                cSelectedPhase = pItem;
                            }
                        }
                    }
                    SelectedPhase = cSelectedPhase;

                    // Search documents
                    DoSearch();
                }
            }
        }
        #endregion

        #region Phases Management

        /// <summary>
        /// Build the list of phases from the selected contract
        /// </summary>
        private void PopulatePhases()
        {
            ObservableCollection<Phase> ocPhases = new()
            {
                // Add the ALL phase
                Phase.All
            };

            if (m_cSelectedContract != null)
            {
                foreach (Phase pItem in Database.Database.Phases)
                {
                    if (pItem.ContractID == m_cSelectedContract.ID)
                    {
                        ocPhases.Add(pItem);
                    }
                }
            }
            Phases = ocPhases;
            // The selection is reset because the previous phase may belong to another contract.
            SelectedPhase = Phase.All;
        }
        #endregion

        #region Commands & Handlers

        /// <summary>
        /// Handle search
        /// </summary>
        private async void DoSearch()
        {
            try
            {
                SetLoadingRunning("Searching...");
                using (WebService wsService = await WebService.Create())
                {
                    // Create search payload
                    DocumentSearchParams parms = new()
                    {
                        ContactID = SelectedContract?.ID
                    };
                    // All stands for no phase filter, so PhaseID is left unset for it.
                    if (SelectedPhase is not PhaseAll)
                    {
                        parms.PhaseID = SelectedPhase.ID;
                    }
                    parms.Name = SearchName;
                    parms.NameSearchType = m_blnFullMatch ? NameSearchTypeEnum.FullMatch : NameSearchTypeEnum.PartialMatch;

                    // Perform search
                    List<DocumentDetails> lstResult = await wsService.DocumentSearchAsync(parms);

                    // Sort alphabetically
                    lstResult.Sort((l, r) => l.Name.CompareTo(r.Name));

                    // Update results
                    Documents = lstResult.ToObservableCollection();
                }
                SetLoadingComplete();
            }
            catch (Exception e)
            {
                // Loading is ended in both paths before the alert is shown.
                SetLoadingComplete();

                await DisplayAlert("Error", "There was an error searching for documents.\n\n" + e.Message, "OK");
            }
        }

        /// <summary>
        /// Handle document selected
        /// </summary>
        /// <param name="ddDocument">The selected document</param>
        private async void DoDocumentSelected(DocumentDetails ddDocument)
        {
            await PushPage<DocumentViewerView>(ddDocument);
        }
        #endregion
    }
}
