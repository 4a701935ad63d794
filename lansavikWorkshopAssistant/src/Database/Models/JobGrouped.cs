/*
 * Merges job records that share the same nine descriptive fields into one list row and tracks how
 * many units each underlying record contributes. FromList, FromCollectionSync and FromJob build
 * the groups, with Match deciding which group a Job joins. Add, Remove, RemoveQuantity, Split and
 * ExtractItemList change the per-record quantities. ToItemList turns the group back into Job
 * objects. Quantity is a cached sum that every mutating method marks dirty. CurrentStyle chooses a
 * Xamarin.Forms style from the Selected, MultiSelect and CurrentProcess state, and setting any of
 * those three raises a change notification for CurrentStyle.
 */
namespace lansavik.WorkshopAssistant.Database.Models
{
    using System.Threading.Tasks;
    using System;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using System.ComponentModel;

    using Xamarin.Forms;

    using Newtonsoft.Json;
    using System.Collections.ObjectModel;

    public class JobGrouped : INotifyPropertyChanged, IComparable<JobGrouped>
    {
        /// <summary>
        /// Value type holding a process name, a selected flag and a multi-select flag. The
        /// constructor assigns each auto-property from the matching argument.
        /// </summary>
        public struct ColorParams
        {
            public string ProcessName { get; set; }
            public bool Selected { get; set; }
            public bool MultiSelect { get; set; }

            public ColorParams(string intProcessName, bool blnSelected, bool blnMultiSelect)
            {
                ProcessName = intProcessName;
                Selected = blnSelected;
                MultiSelect = blnMultiSelect;
            }
        }

        private int m_intContractID;
        private int? m_intPhaseID;
        private string m_strContractName;
        private string m_strBundle;
        private string m_strPhase;
        private string m_strMarkName;
        private string m_strProcessName;
        private string m_strDescription;
        private double? m_dblLength;

        private bool m_blnSelected;
        private bool m_blnMultiSelect;
        private string m_strCurrentProcess;

        /// <summary>
        /// One entry per distinct key: ProductionWorkOrderProcessID, ProductionWorkOrderContractID
        /// and ItemReservationID. It is created with the object, so it is never null. Add(Job) also
        /// uses it as its lock object. Entries whose quantity drops to zero can stay in the list,
        /// and ToItemList skips them.
        /// </summary>
        private List<JobQuantity> m_lstJobQuantities = new List<JobQuantity>();

        /// <summary>
        /// Cached total of the entry quantities, valid only while m_blnQuantityDirty is false.
        /// </summary>
        private int m_intQuantity;

        /// <summary>
        /// Starts true so the first read of Quantity computes the sum. Every method that changes an
        /// entry quantity must set it again, or Quantity returns a stale total.
        /// </summary>
        private bool m_blnQuantityDirty = true;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Equality covers only the descriptive fields, not the work-order or reservation IDs. Jobs
        /// that differ only in those IDs fall into the same group as separate entries. String ==
        /// compares values, and two null nullable values count as equal.
        /// </summary>
        public bool Match(Job jJob)
        {
            if (jJob.ContractID == m_intContractID &&
                jJob.PhaseID == m_intPhaseID &&
                jJob.ContractName == m_strContractName &&
                jJob.Bundle == m_strBundle &&
                jJob.Phase == m_strPhase &&
                jJob.MarkName == m_strMarkName &&
                jJob.ProcessName == m_strProcessName &&
                jJob.Description == m_strDescription &&
                jJob.Length == m_dblLength)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Uses the same nine-field comparison as Match(Job), so two groups that match here could
        /// be combined with Add(JobGrouped).
        /// </summary>
        public bool Match(JobGrouped jgGroup)
        {
            if (jgGroup.ContractID == m_intContractID &&
                jgGroup.PhaseID == m_intPhaseID &&
                jgGroup.ContractName == m_strContractName &&
                jgGroup.Bundle == m_strBundle &&
                jgGroup.Phase == m_strPhase &&
                jgGroup.MarkName == m_strMarkName &&
                jgGroup.ProcessName == m_strProcessName &&
                jgGroup.Description == m_strDescription &&
                jgGroup.Length == m_dblLength)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Moves intAmount units into a new group with the same descriptive fields. It walks the
        /// entries front to back, taking whole entries until one holds more than the remainder,
        /// then splits that entry. Example with entries 3 and 5 and a split of 4: the entry of 3 is
        /// copied whole and zeroed, leaving a remainder of 1. The entry of 5 then gives 1 to the
        /// result and keeps 4. Both groups end with a quantity of 4.
        /// </summary>
        public JobGrouped Split(int intAmount)
        {
            JobGrouped jgResult = new JobGrouped();
            int intI;

            int intRemainder = intAmount;

            // An amount larger than the cached total throws, and nothing is changed.
            if (intAmount <= this.Quantity)
            {
                jgResult.ContractID = m_intContractID;
                jgResult.PhaseID = m_intPhaseID;
                jgResult.ContractName = m_strContractName;
                jgResult.Bundle = m_strBundle;
                jgResult.m_strPhase = m_strPhase;
                jgResult.MarkName = m_strMarkName;
                jgResult.ProcessName = m_strProcessName;
                jgResult.Description = m_strDescription;
                jgResult.m_dblLength = m_dblLength;

                for (intI = 0; intI < m_lstJobQuantities.Count; intI++)
                {
                    if (m_lstJobQuantities[intI].Quantity > intRemainder)
                    {
                        // Copies the entry's IDs with only the remaining amount, so the source and
                        // result entries are separate objects.
                        jgResult.m_lstJobQuantities.Add(new JobQuantity(m_lstJobQuantities[intI], intRemainder));
                        m_lstJobQuantities[intI].Quantity -= intRemainder;
                        break;
                    }
                    else
                    {
                        jgResult.m_lstJobQuantities.Add(new JobQuantity(m_lstJobQuantities[intI]));
                        intRemainder -= m_lstJobQuantities[intI].Quantity;
                        // The entry is zeroed rather than removed, so the loop index stays valid.
                        m_lstJobQuantities[intI].Quantity = 0;
                    }
                }

                m_blnQuantityDirty = true;
                NotifyPropertyChanged("Quantity");
            }
            else
            {
                throw (new IndexOutOfRangeException("Not enough jobs in group to split."));
            }

            return (jgResult);
        }

        /// <summary>
        /// Builds Job objects covering intAmount units, taking positive-quantity entries from the
        /// front. The last entry used contributes only the remainder. Example with entries 2 and 6
        /// and an amount of 5: this yields Jobs of 2 and 3. The entries' own quantities are left as
        /// they were. An amount above Quantity returns an empty list.
        /// </summary>
        public List<Job> ExtractItemList(int intAmount)
        {
            List<Job> lstResult = new List<Job>();
            Job jItem;

            JobQuantity jqItem;

            int intI;
            int intRemainder = intAmount;

            if (intAmount <= this.Quantity)
            {
                for (intI = 0; intI < m_lstJobQuantities.Count; intI++)
                {
                    jqItem = m_lstJobQuantities[intI];

                    // Uses >= so an entry that exactly covers the remainder ends the loop here,
                    // and no further entry is visited.
                    if (jqItem.Quantity >= intRemainder)
                    {
                        jItem = new Job();
                        jItem.ContractID = jqItem.ContractID;
                        jItem.PhaseID = m_intPhaseID;
                        jItem.ContractName = m_strContractName;
                        jItem.Bundle = m_strBundle;
                        jItem.Phase = m_strPhase;
                        jItem.MarkName = m_strMarkName;
                        jItem.ProcessName = m_strProcessName;
                        jItem.Description = m_strDescription;
                        jItem.Length = m_dblLength;
                        jItem.Quantity = intRemainder;
                        jItem.ProductionWorkOrderProcessID = jqItem.ProductionWorkOrderProcessID;
                        jItem.ProductionWorkOrderContractID = jqItem.ProductionWorkOrderContractID;
                        jItem.ProductionWorkOrderID = jqItem.ProductionWorkOrderID;
                        jItem.ProcessID = jqItem.ProcessID;
                        jItem.ItemReservationID = jqItem.ItemReservationID;
                        jItem.MarkID = jqItem.MarkID;

                        lstResult.Add(jItem);
                        break;
                    }
                    else if (jqItem.Quantity > 0)
                    {
                        jItem = new Job();
                        jItem.ContractID = jqItem.ContractID;
                        jItem.PhaseID = m_intPhaseID;
                        jItem.ContractName = m_strContractName;
                        jItem.Bundle = m_strBundle;
                        jItem.Phase = m_strPhase;
                        jItem.MarkName = m_strMarkName;
                        jItem.ProcessName = m_strProcessName;
                        jItem.Description = m_strDescription;
                        jItem.Length = m_dblLength;
                        jItem.Quantity = jqItem.Quantity;
                        jItem.ProductionWorkOrderProcessID = jqItem.ProductionWorkOrderProcessID;
                        jItem.ProductionWorkOrderContractID = jqItem.ProductionWorkOrderContractID;
                        jItem.ProductionWorkOrderID = jqItem.ProductionWorkOrderID;
                        jItem.ProcessID = jqItem.ProcessID;
                        jItem.ItemReservationID = jqItem.ItemReservationID;
                        jItem.MarkID = jqItem.MarkID;

                        lstResult.Add(jItem);
                        intRemainder -= jqItem.Quantity;
                    }
                }

                m_blnQuantityDirty = true;
                NotifyPropertyChanged("Quantity");
            }

            return (lstResult);
        }

        /// <summary>
        /// Merges the job into an entry with the same three key IDs by adding its quantity.
        /// Otherwise it appends a new entry. The other IDs on a merged entry stay those of the
        /// first job that created it.
        /// </summary>
        public void Add(Job jJob)
        {
            bool blnMatch = false;

            lock (m_lstJobQuantities)
            {
                foreach (JobQuantity jqItem in m_lstJobQuantities)
                {
                    if (jqItem.ProductionWorkOrderProcessID == jJob.ProductionWorkOrderProcessID &&
                        jqItem.ProductionWorkOrderContractID == jJob.ProductionWorkOrderContractID &&
                        jqItem.ItemReservationID == jJob.ItemReservationID)
                    {
                        jqItem.Quantity += jJob.Quantity;
                        blnMatch = true;
                        break;
                    }
                }

                if (!blnMatch)
                {
                    m_lstJobQuantities.Add(new JobQuantity(jJob));
                }

                m_blnQuantityDirty = true;
            }

            // Raised after the lock is released, so handlers run without holding the list lock.
            NotifyPropertyChanged("Quantity");
        }

        /// <summary>
        /// Merges each entry of the other group by the same three key IDs. Unmatched entries are
        /// added as copies, so no entry object is shared between the groups. The caller is
        /// responsible for the groups being compatible: Match is not checked here.
        /// </summary>
        public void Add(JobGrouped jgGroup)
        {
            bool blnMatch;

            foreach (JobQuantity jqItem in jgGroup.m_lstJobQuantities)
            {
                blnMatch = false;

                foreach (JobQuantity eqItem in m_lstJobQuantities)
                {
                    if (eqItem.ProductionWorkOrderProcessID == jqItem.ProductionWorkOrderProcessID &&
                        eqItem.ProductionWorkOrderContractID == jqItem.ProductionWorkOrderContractID &&
                        eqItem.ItemReservationID == jqItem.ItemReservationID)
                    {
                        eqItem.Quantity += jqItem.Quantity;
                        blnMatch = true;
                        break;
                    }
                }

                if (!blnMatch)
                {
                    m_lstJobQuantities.Add(new JobQuantity(jqItem));
                }
            }

            m_blnQuantityDirty = true;
            NotifyPropertyChanged("Quantity");

            //Added toi ability to clean out the source so we're not double adding later by accident.
            jgGroup.m_lstJobQuantities.Clear();
            jgGroup.m_blnQuantityDirty = true;
            jgGroup.NotifyPropertyChanged("Quantity");
        }

        /// <summary>
        /// Finds the first entry with the job's three key IDs. If that entry holds more than the
        /// job's quantity, the job's quantity is subtracted. Otherwise the whole entry is dropped.
        /// If nothing matches, the list is unchanged but Quantity is still re-announced.
        /// </summary>
        public void Remove(Job jJob)
        {
            foreach (JobQuantity jqItem in m_lstJobQuantities)
            {
                if (jqItem.ProductionWorkOrderProcessID == jJob.ProductionWorkOrderProcessID &&
                    jqItem.ProductionWorkOrderContractID == jJob.ProductionWorkOrderContractID &&
                    jqItem.ItemReservationID == jJob.ItemReservationID)
                {
                    if (jqItem.Quantity > jJob.Quantity)
                    {
                        jqItem.Quantity -= jJob.Quantity;
                        break;
                    }
                    else
                    {
                        // The break right after removing is required, because modifying a List<T>
                        // during foreach makes the next iteration throw InvalidOperationException.
                        m_lstJobQuantities.Remove(jqItem);
                        break;
                    }
                }
            }

            m_blnQuantityDirty = true;
            NotifyPropertyChanged("Quantity");
        }

        /// <summary>
        /// Takes units from the last entry backwards. Example with entries 3 and 5 and a removal of
        /// 6: the entry of 5 is zeroed, leaving a remainder of 1, and the entry of 3 becomes 2, so
        /// Quantity becomes 2. Removing more than the total zeroes every entry without throwing.
        /// </summary>
        public void RemoveQuantity(int intQuantity)
        {
            int intI;
            int intRemainder = intQuantity;

            for (intI = (m_lstJobQuantities.Count - 1); intI >= 0; intI--)
            {
                if (m_lstJobQuantities[intI].Quantity > intRemainder)
                {
                    m_lstJobQuantities[intI].Quantity -= intRemainder;
                    break;
                }
                else
                {
                    intRemainder -= m_lstJobQuantities[intI].Quantity;
                    m_lstJobQuantities[intI].Quantity = 0;
                }
            }

            m_blnQuantityDirty = true;
            NotifyPropertyChanged("Quantity");
        }

        /// <summary>
        /// Produces one Job per entry with a positive quantity. The group supplies the descriptive
        /// fields, and each entry supplies its own ContractID and IDs. Unlike ExtractItemList, the
        /// whole current quantity is included.
        /// </summary>
        public List<Job> ToItemList()
        {
            Job jItem;
            List<Job> lstResult = new List<Job>();

            foreach (JobQuantity iqSource in m_lstJobQuantities)
            {
                if (iqSource.Quantity > 0)
                {
                    jItem = new Job();
                    jItem.ContractID = iqSource.ContractID;
                    jItem.PhaseID = m_intPhaseID;
                    jItem.ContractName = m_strContractName;
                    jItem.Bundle = m_strBundle;
                    jItem.Phase = m_strPhase;
                    jItem.MarkName = m_strMarkName;
                    jItem.ProcessName = m_strProcessName;
                    jItem.Description = m_strDescription;
                    jItem.Length = m_dblLength;
                    jItem.Quantity = iqSource.Quantity;
                    jItem.ProductionWorkOrderProcessID = iqSource.ProductionWorkOrderProcessID;
                    jItem.ProductionWorkOrderContractID = iqSource.ProductionWorkOrderContractID;
                    jItem.ProductionWorkOrderID = iqSource.ProductionWorkOrderID;
                    jItem.ProcessID = iqSource.ProcessID;
                    jItem.ItemReservationID = iqSource.ItemReservationID;
                    jItem.MarkID = iqSource.MarkID;

                    lstResult.Add(jItem);
                }
            }

            return (lstResult);
        }

        /// <summary>
        /// Groups the jobs on a thread-pool thread via Task.Run. The caller must not change lstJobs
        /// until the task completes. Each job is compared against the groups built so far, so
        /// groups keep the order in which their first job appeared, and the work grows with jobs
        /// times groups.
        /// </summary>
        public static Task<List<JobGrouped>> FromList(List<Job> lstJobs, bool blnMultiSelect, string strCurrentProcess)
        {
            return (Task.Run(() =>
            {
                List<JobGrouped> lstResult = new List<JobGrouped>();

                bool blnMatched;

                foreach (Job jJob in lstJobs)
                {
                    blnMatched = false;

                    foreach (JobGrouped jgGroup in lstResult)
                    {
                        if (jgGroup.Match(jJob))
                        {
                            jgGroup.Add(jJob);
                            blnMatched = true;
                            break;
                        }
                    }

                    if (!blnMatched)
                    {
                        lstResult.Add(JobGrouped.FromJob(jJob, blnMultiSelect, strCurrentProcess));
                    }
                }

                return (lstResult);
            }));
        }

        /// <summary>
        /// Performs the same grouping as FromList, run on the calling thread and read straight from
        /// the observable collection.
        /// </summary>
        public static List<JobGrouped> FromCollectionSync(ObservableCollection<Job> ocJobsSource, bool blnMultiSelect, string strCurrentProcess)
        {
            List<JobGrouped> lstResult = new List<JobGrouped>();
            bool blnMatched;

            foreach (Job jJob in ocJobsSource)
            {
                blnMatched = false;

                foreach (JobGrouped jgGroup in lstResult)
                {
                    if (jgGroup.Match(jJob))
                    {
                        jgGroup.Add(jJob);
                        blnMatched = true;
                        break;
                    }
                }

                if (!blnMatched)
                {
                    lstResult.Add(JobGrouped.FromJob(jJob, blnMultiSelect, strCurrentProcess));
                }
            }

            return (lstResult);
        }

        /// <summary>
        /// Sets fields directly, so no change events are raised. The collection initializer adds
        /// the first entry to the list already created by the field initializer. Selected starts
        /// false.
        /// </summary>
        public static JobGrouped FromJob(Job jJob, bool blnMultiSelect, string strCurrentProcess)
        {
            return (new JobGrouped
            {
                m_intContractID = jJob.ContractID,
                m_intPhaseID = jJob.PhaseID,
                m_strContractName = jJob.ContractName,
                m_strBundle = jJob.Bundle,
                m_strPhase = jJob.Phase,
                m_strMarkName = jJob.MarkName,
                m_strProcessName = jJob.ProcessName,
                m_strDescription = jJob.Description,
                m_dblLength = jJob.Length,

                m_lstJobQuantities = { new JobQuantity(jJob) },

                m_blnMultiSelect = blnMultiSelect,
                m_strCurrentProcess = strCurrentProcess
            });
        }

        public int ContractID { get { return m_intContractID; } set { SetValue<int>(ref m_intContractID, value, "ContractID"); } }
        public int? PhaseID { get { return m_intPhaseID; } set { SetValue<int?>(ref m_intPhaseID, value, "PhaseID"); } }
        public string ContractName { get { return m_strContractName; } set { SetValue<string>(ref m_strContractName, value, "ContractName"); } }
        public string Bundle { get { return m_strBundle; } set { SetValue<string>(ref m_strBundle, value, "Bundle"); } }
        public string Phase { get { return m_strPhase; } set { SetValue<string>(ref m_strPhase, value, "Phase"); } }
        public string MarkName { get { return m_strMarkName; } set { SetValue<string>(ref m_strMarkName, value, "MarkName"); } }
        public string ProcessName { get { return m_strProcessName; } set { SetValue<string>(ref m_strProcessName, value, "ProcessName"); } }
        public string Description { get { return m_strDescription; } set { SetValue<string>(ref m_strDescription, value, "Description"); } }
        public double? Length { get { return m_dblLength; } set { SetValue<double?>(ref m_dblLength, value, "Length"); } }

        /// <summary>
        /// Read-only and computed lazily. A mutating method raises the change notification, and the
        /// next read re-sums the entries once and clears the dirty flag.
        /// </summary>
        public int Quantity
        {
            get
            {
                if(m_blnQuantityDirty)
                {
                    m_intQuantity = 0;

                    foreach(JobQuantity jqItem in m_lstJobQuantities)
                    {
                        m_intQuantity += jqItem.Quantity;
                    }

                    m_blnQuantityDirty = false;
                }

                return m_intQuantity;
            }
        }

        /// <summary>
        /// The CurrentStyle notification follows only when SetValue reports a real change, so
        /// assigning the same value is silent.
        /// </summary>
        public bool Selected { get { return m_blnSelected; } set { if (SetValue<bool>(ref m_blnSelected, value, "Selected")) { NotifyPropertyChanged("CurrentStyle"); } } }
        public bool MultiSelect { get { return m_blnMultiSelect; } set { if (SetValue<bool>(ref m_blnMultiSelect, value, "MultiSelect")) { NotifyPropertyChanged("CurrentStyle"); } } }
        public string CurrentProcess { get { return m_strCurrentProcess; } set { if (SetValue<string>(ref m_strCurrentProcess, value, "CurrentProcess")) { NotifyPropertyChanged("CurrentStyle"); } } }

        /// <summary>
        /// Excluded from Json.NET serialization because it resolves a live style object from
        /// application resources.
        /// </summary>
        [JsonIgnore]
        public Style CurrentStyle
        {
            get
            {
                object objStyle;
                string strStyle;

                // In multi-select mode, a selected row always uses the selected style. An
                // unselected row is a mismatch only when a current process is set and differs from
                // ProcessName.
                if (m_blnMultiSelect)
                {
                    if (m_strCurrentProcess != null)
                    {
                        if (m_blnSelected)
                        {
                            strStyle = "JA_ListJobSelected";
                        }
                        else
                        {
                            if (m_strProcessName == m_strCurrentProcess)
                            {
                                strStyle = "JA_ListJobMatch";
                            }
                            else
                            {
                                strStyle = "JA_ListJobMismatch";
                            }
                        }
                    }
                    else
                    {
                        if (m_blnSelected)
                        {
                            strStyle = "JA_ListJobSelected";
                        }
                        else
                        {
                            strStyle = "JA_ListJobMatch";
                        }
                    }
                }
                else
                {
                    // In single-select mode there is no selected style. Only an unselected row
                    // whose process differs from a non-null current process is marked as a
                    // mismatch.
                    if (m_strCurrentProcess != null)
                    {
                        if (!m_blnSelected && m_strProcessName != m_strCurrentProcess)
                        {
                            strStyle = "JA_ListJobMismatch";
                        }
                        else
                        {
                            strStyle = "JA_ListJobNormal";
                        }
                    }
                    else
                    {
                        strStyle = "JA_ListJobNormal";
                    }
                }

                // Returns null when the chosen key is not defined in the application resources.
                if (Application.Current.Resources.TryGetValue(strStyle, out objStyle))
                {
                    return ((Style)objStyle);
                }
                else
                {
                    return (null);
                }
            }
        }

        public override string ToString()
        {
            // Can return null when MarkName is unset.
            return (this.m_strMarkName);
        }

        /// <summary>
        /// CallerMemberName fills in the calling member's name when no name is passed. The
        /// null-conditional invoke does nothing when there are no subscribers.
        /// </summary>
        protected void NotifyPropertyChanged([CallerMemberName] string strPropertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(strPropertyName));
        }

        /// <summary>
        /// Uses object.Equals, so nulls and boxed value types compare safely. It returns true only
        /// when the field was actually changed and the event was raised.
        /// </summary>
        protected bool SetValue<T>(ref T tStore, T tValue, string strPropertyName)
        {
            if (!object.Equals(tStore, tValue))
            {
                tStore = tValue;

                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(strPropertyName));

                return (true);
            }
            else
            {
                return (false);
            }
        }

        /// <summary>
        /// Orders by ContractName, then Bundle, then Phase, then MarkName, using culture-sensitive
        /// string.Compare, where null sorts before any string. Other must not be null.
        /// </summary>
        public int CompareTo(JobGrouped other)
        {
            int intResult = string.Compare(m_strContractName, other.m_strContractName);

            if (intResult != 0)
                return (intResult);

            intResult = string.Compare(m_strBundle, other.m_strBundle);

            if (intResult != 0)
                return (intResult);

            intResult = string.Compare(m_strPhase, other.m_strPhase);

            if (intResult != 0)
                return (intResult);

            return (string.Compare(m_strMarkName, other.m_strMarkName));
        }

        /// <summary>
        /// Quantity held for one source record, along with the IDs needed to rebuild a Job from it.
        /// The three constructors copy an entry, copy an entry with a new quantity, or take the
        /// values from a Job.
        /// </summary>
        private class JobQuantity
        {
            public int ProductionWorkOrderProcessID { get; set; }
            public int ProductionWorkOrderContractID { get; set; }
            public int ProductionWorkOrderID { get; set; }
            public int ProcessID { get; set; }
            public int? ItemReservationID { get; set; }
            public int MarkID { get; set; }
            public int ContractID { get; set; }
            public int Quantity { get; set; }

            public JobQuantity(JobQuantity iqSource)
            {
                this.ProductionWorkOrderProcessID = iqSource.ProductionWorkOrderProcessID;
                this.ProductionWorkOrderContractID = iqSource.ProductionWorkOrderContractID;
                this.ProductionWorkOrderID = iqSource.ProductionWorkOrderID;
                this.ProcessID = iqSource.ProcessID;
                this.ItemReservationID = iqSource.ItemReservationID;
                this.MarkID = iqSource.MarkID;
                this.ContractID = iqSource.ContractID;
                this.Quantity = iqSource.Quantity;
            }

            public JobQuantity(JobQuantity iqSource, int intQuantity)
            {
                this.ProductionWorkOrderProcessID = iqSource.ProductionWorkOrderProcessID;
                this.ProductionWorkOrderContractID = iqSource.ProductionWorkOrderContractID;
                this.ProductionWorkOrderID = iqSource.ProductionWorkOrderID;
                this.ProcessID = iqSource.ProcessID;
                this.ItemReservationID = iqSource.ItemReservationID;
                this.MarkID = iqSource.MarkID;
                this.ContractID = iqSource.ContractID;
                this.Quantity = intQuantity;
            }

            public JobQuantity(Job jSource)
            {
                this.ProductionWorkOrderProcessID = jSource.ProductionWorkOrderProcessID;
                this.ProductionWorkOrderContractID = jSource.ProductionWorkOrderContractID;
                this.ProductionWorkOrderID = jSource.ProductionWorkOrderID;
                this.ProcessID = jSource.ProcessID;
                this.ItemReservationID = jSource.ItemReservationID;
                this.MarkID = jSource.MarkID;
                this.ContractID = jSource.ContractID;
                this.Quantity = jSource.Quantity;
            }
        }
    } //End class JobGrouped
}
