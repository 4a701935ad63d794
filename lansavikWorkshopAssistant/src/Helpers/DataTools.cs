/*
 * Builds ObservableCollection lists for the screens by filtering database tables and sorting
 * entities. Employee and process filters come from comma-separated settings, and an empty setting
 * lets every row through. Contract and generic filtering take a caller-supplied predicate instead.
 * The sort order for processes is chosen by a setting; the other sorts compare by name or text.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using lansavik.WorkshopAssistant.Database;
using lansavik.WorkshopAssistant.Database.Models;
using lansavik.WorkshopAssistant.Enums;

namespace lansavik.WorkshopAssistant.Helpers
{
    /// <summary>
    /// Miscellaneous helper functions that did not fit in anywhere else.
    /// </summary>
    public static class DataTools
    {
        /// <summary>
        /// Keeps employees whose Code appears in the employee filter setting. Both sides are
        /// upper-cased, so "ab, CD" matches codes "AB" and "cd". With no filter entries, every
        /// employee is returned.
        /// </summary>
        public static ObservableCollection<Employee> FilterEmployees(Table<Employee> tEmployees)
        {
            List<string> listFilter = new List<string>();
            ObservableCollection<Employee> ocFiltered = new ObservableCollection<Employee>();

            if (!string.IsNullOrEmpty(Settings.JobAssistant_EmployeeFilter))
                foreach (string s in Settings.JobAssistant_EmployeeFilter.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    listFilter.Add(s.Trim().ToUpper());
                }

            foreach (Employee eEmployee in tEmployees)
            {
                if ((listFilter.Count == 0) || (listFilter.Contains(eEmployee.Code.ToUpper())))
                    ocFiltered.Add(eEmployee);
            }

            return ocFiltered;
        }

        /// <summary>
        /// Unlike the employee filter, entries are only trimmed and are compared case-sensitively
        /// with Process.Code.
        /// </summary>
        public static ObservableCollection<Process> FilterProcesses(this Table<Process> tProcesses)
        {
            List<string> listFilter = new List<string>();
            ObservableCollection<Process> ocFiltered = new ObservableCollection<Process>();

            if (!string.IsNullOrEmpty(Settings.JobAssistant_ProcessCodeFilter))
                foreach (string s in Settings.JobAssistant_ProcessCodeFilter.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    listFilter.Add(s.Trim());
                }

            foreach (Process p in tProcesses)
            {
                if ((listFilter.Count == 0) || (listFilter.Contains(p.Code)))
                    ocFiltered.Add(p);
            }

            return ocFiltered;
        }

        public static ObservableCollection<Contract> FilterContracts(Table<Contract> tContracts, Predicate<Contract> pTest)
        {
            ObservableCollection<Contract> ocFiltered = new ObservableCollection<Contract>();

            foreach (Contract contract in tContracts)
            {
                if (pTest(contract))
                {
                    ocFiltered.Add(contract);
                }
            }

            return ocFiltered;
        }

        /// <summary>
        /// Generic form of FilterContracts for any Row type, keeping table order and each item the
        /// predicate accepts.
        /// </summary>
        public static ObservableCollection<T> Filter<T>(this Table<T> tItems, Predicate<T> pTest) where T : Row, new()
        {
            ObservableCollection<T> ocFiltered = new ObservableCollection<T>();

            foreach (T item in tItems)
            {
                if (pTest(item))
                {
                    ocFiltered.Add(item);
                }
            }

            return ocFiltered;
        }

        public static ObservableCollection<Employee> SortEmployees(IEnumerable<Employee> eEmployees)
        {
            return eEmployees.ToObservableCollectionSort((x, y) => x.Name.CompareTo(y.Name));
        }

        /// <summary>
        /// Copies the input into a list before sorting so the caller's sequence is not reordered.
        /// Any sort method not listed below leaves the input order unchanged.
        /// </summary>
        public static ObservableCollection<Process> SortProcesses(this IEnumerable<Process> eProcesses)
        {
            List<Process> listTemp = new List<Process>(eProcesses);

            switch (Settings.JobAssistant_ProcessSortMethod)
            {
                case ProcessSortMethod.ByName:
                    listTemp.Sort((x, y) => x.Name.CompareTo(y.Name));
                    break;
                case ProcessSortMethod.ByCode:
                    // ByCode orders by the numeric ID, not by the Code text.
                    listTemp.Sort((x, y) => x.ID.CompareTo(y.ID));
                    break;
                case ProcessSortMethod.ByStrumis:
                    listTemp.Sort((x, y) => x.SortOrder.CompareTo(y.SortOrder));
                    break;
            }

            return new ObservableCollection<Process>(listTemp);
        }

        public static ObservableCollection<Contract> SortContracts(this IEnumerable<Contract> eContracts)
        {
            return eContracts.ToObservableCollectionSort((x, y) => x.Name.CompareTo(y.Name));
        }

        public static ObservableCollection<Trailer> SortTrailers(IEnumerable<Trailer> eTrailers)
        {
            return eTrailers.ToObservableCollectionSort((x, y) => x.Name.CompareTo(y.Name));
        }

        public static ObservableCollection<ShippingAgent> SortShippingAgents(IEnumerable<ShippingAgent> eShippingAgents)
        {
            return eShippingAgents.ToObservableCollectionSort((x, y) => x.Name.CompareTo(y.Name));
        }

        public static ObservableCollection<Phase> SortPhases(IEnumerable<Phase> ePhases)
        {
            return ePhases.ToObservableCollectionSort((x, y) => x.Name.CompareTo(y.Name));
        }

        public static ObservableCollection<ProductionPhotosHeading> SortProductionPhotosHeadings(IEnumerable<ProductionPhotosHeading> eHeadings)
        {
            return eHeadings.ToObservableCollectionSort((x, y) => x.Text.CompareTo(y.Text));
        }

        public static ObservableCollection<Address> SortAddresses(IEnumerable<Address> eAddresses)
        {
            return eAddresses.ToObservableCollectionSort((x, y) => x.Name.CompareTo(y.Name));
        }

        /// <summary>
        /// Reads the same setting as FilterProcesses but keeps only entries of the form
        /// "P&lt;number&gt;" as process IDs. For example, " P12, WELD, 7" yields [12], since "WELD"
        /// and "7" do not start with P.
        /// </summary>
        public static List<int> GetProcessFilterList()
        {
            List<int> listProcesses = new List<int>();

            if (!string.IsNullOrEmpty(Settings.JobAssistant_ProcessCodeFilter))
            {
                foreach (string s in Settings.JobAssistant_ProcessCodeFilter.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    // Check if this is of the form P[x] where [x] is a number..but not only just a number
                    if ((s.Trim().StartsWith("P")) && int.TryParse(s.Trim().Substring(1), out int intValue))
                        listProcesses.Add(intValue);
                }
            }

            return listProcesses;
        }
    }
}
