/*
 * A contract picker. It loads all contracts sorted by DataTools and narrows them with a
 * case-insensitive name search. When the page is popped, it hands the chosen contract back to the
 * caller inside a Results object. Init can set instructions and a preselected contract through
 * InitData, and the select command is enabled only while a contract is selected.
 */
using System;
using System.Collections.ObjectModel;

using Xamarin.Forms;

using lansavik.WorkshopAssistant.Database;
using lansavik.WorkshopAssistant.Database.Models;
using lansavik.WorkshopAssistant.Helpers;

namespace lansavik.WorkshopAssistant.ViewModels.Selectors
{
	public class SelectContractViewModel : BaseViewModel
	{
        private string m_strInstructions;
		private ObservableCollection<Contract> m_ocContracts;
		private Contract m_cSelectedContract;

		public SelectContractViewModel()
			: base()
		{
			this.Search = new Command<string>(this.DoSearch);
			// A selection is required before the page can close with a result.
			this.SelectContract = new Command(this.DoSelectContract, () => { return(m_cSelectedContract != null); });

			// The full sorted list is shown before any search.
			this.Contracts = DataTools.SortContracts(Database.Database.Contracts);
		}

        public string Instructions
        {
            get
            {
                return (m_strInstructions);
            }
            private set
            {
                if (!object.Equals(m_strInstructions, value))
                {
                    m_strInstructions = value;

                    this.NotifyPropertyChanged("Instructions");
                }
            }
        }

		public ObservableCollection<Contract> Contracts
		{
			get
			{
				return(m_ocContracts);
			}
			private set
			{
				// No equality check here: each assignment replaces the list and notifies, even
				// when the same reference is assigned.
				m_ocContracts = value;

				this.NotifyPropertyChanged("Contracts");
			}
		}

		public Contract SelectedContract
		{
			get
			{
				return(m_cSelectedContract);
			}
			set
			{
				// Stored without comparison, so setting the same contract still notifies and
				// re-checks SelectContract.
				m_cSelectedContract = value;

				this.NotifyPropertyChanged("SelectedContract");
				this.SelectContract.ChangeCanExecute();
			}
		}

		public Command<string> Search
		{
			get;
		}

		public Command SelectContract
		{
			get;
		}

		/// <summary>
		/// Each search re-sorts the full list from the database and filters that, not the current
		/// list, so removing characters widens the results again. For example, "ab" matches both
		/// "Slab Works" and "ABC Ltd".
		/// </summary>
		private void DoSearch(string strValue)
		{
			if (!string.IsNullOrEmpty(strValue))
			{
				ObservableCollection<Contract> ocFiltered = new ObservableCollection<Contract>();
				ObservableCollection<Contract> ocSorted = DataTools.SortContracts(Database.Database.Contracts);

				foreach (Contract cContract in ocSorted)
				{
					if (cContract.Name.ToLower().Contains(strValue.ToLower()))
					{
						ocFiltered.Add(cContract);
					}
				}

				this.Contracts = ocFiltered;
			}
			else
			{
				// Null or empty text restores the full sorted list.
				this.Contracts = DataTools.SortContracts(Database.Database.Contracts);
			}
		}

		private async void DoSelectContract()
		{
			await this.PopPage(new Results(m_cSelectedContract));
		}

        protected override void Init(object initData)
        {
            InitData idInitData = initData as InitData;

            if (idInitData != null)
            {
                this.Instructions = idInitData.Instructions;

                // Matched by ID rather than by reference, so a contract object from elsewhere
                // still finds its entry. No match leaves nothing selected.
                if (idInitData.SelectedContract != null)
                {
                    ObservableCollection<Contract> ocSorted = DataTools.SortContracts(Database.Database.Contracts);

                    foreach (Contract cContract in ocSorted)
                    {
                        if (cContract.ID == idInitData.SelectedContract.ID)
                        {
                            this.SelectedContract = cContract;

                            break;
                        }
                    }
                }
            }
        }

		/// <summary>
		/// Options passed in by the caller. The one-argument constructor leaves SelectedContract
		/// null, so nothing is preselected.
		/// </summary>
		public class InitData
		{
            public string Instructions
            {
                get;
                set;
            }

			public Contract SelectedContract
			{
				get;
				set;
			}
            
            public InitData(string strInstructions)
            {
                this.Instructions = strInstructions;
            }
            
			public InitData(string strInstructions, Contract cSelectedContract)
			{
                this.Instructions = strInstructions;
				this.SelectedContract = cSelectedContract;
			}
		}

		public class Results
		{
			public Contract SelectedContract
			{
				get;
			}

			public Results(Contract cSelectedContract)
			{
				this.SelectedContract = cSelectedContract;
			}
		}
	}
}
