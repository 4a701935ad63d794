/*
 * Holds one production job as a bindable row and converts it to and from the SyveTro job model
 * used by the web service. Each property setter routes through the inherited SetValue.
 * Constructors, Duplicate and the field initializers write the backing fields directly instead, so
 * building or copying a job goes around SetValue. Static helpers convert whole lists in both
 * directions, preserving order. CompareTo gives a sort order by contract, bundle, phase, mark,
 * process and reservation, and Match tests field-by-field equality for every value Duplicate
 * copies except Quantity.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace lansavik.WorkshopAssistant.Database.Models
{
    public class Job : Row, IComparable<Job>
    {
        /// <summary>
        /// Backing fields are assigned directly by the constructors and Duplicate; only the
        /// property setters go through SetValue.
        /// </summary>
        private int m_intProductionWorkOrderProcessID;
        private int m_intProductionWorkOrderContractID;
        private int m_intProductionWorkOrderID;
        private int m_intProcessID;
        private int? m_intItemReservationID;
        private int m_intMarkID;
        private int m_intContractID;
        private int? m_intPhaseID;
        private int m_intQuantity;
        private string m_strContractName;
        private string m_strBundle;
        private string m_strPhase;
        private string m_strMarkName;
        private string m_strProcessName;
        private string m_strDescription;
        private double? m_dblLength;
        private string m_strNotes;
        private DateTime? m_dtStartTime;
        private bool m_blnSelected;

        /// <summary>
        /// These follow the ShouldSerialize&lt;Property&gt; naming convention; serializers that
        /// honor it skip a property whose method returns false. Only ProductionWorkOrderContractID
        /// returns true, and properties with no such method, such as Notes, Quantity and
        /// ItemReservationID, are governed by the serializer's default.
        /// </summary>
        public bool ShouldSerializeContractName()
        { return false; }

        public bool ShouldSerializePhase()
        { return false; }

        public bool ShouldSerializeBundle()
        { return false; }

        public bool ShouldSerializeMarkName()
        { return false; }

        public bool ShouldSerializeProcessName()
        { return false; }

        public bool ShouldSerializeDescription()
        { return false; }

        public bool ShouldSerializeStartTime()
        { return false; }

        public bool ShouldSerializeLength()
        { return false; }

        public bool ShouldSerializeProductionWorkOrderContractID()
        { return true; }

        public bool ShouldSerializeProductionWorkOrderID()
        { return false; }

        public bool ShouldSerializeProcessID()
        { return false; }

        public bool ShouldSerializeMarkID()
        { return false; }

        public int ProductionWorkOrderProcessID
        {
            get { return m_intProductionWorkOrderProcessID; }
            // Every setter passes its own property name as a string, so renaming a property means
            // updating that literal too.
            set { SetValue(ref m_intProductionWorkOrderProcessID, value, "ProductionWorkOrderProcessID", true); }
        }

        public int ProductionWorkOrderContractID
        {
            get { return m_intProductionWorkOrderContractID; }
            set { SetValue(ref m_intProductionWorkOrderContractID, value, "ProductionWorkOrderContractID", true); }
        }

        public int ProductionWorkOrderID
        {
            get { return m_intProductionWorkOrderID; }
            set { SetValue(ref m_intProductionWorkOrderID, value, "ProductionWorkOrderID", true); }
        }

        public int ProcessID
        {
            get { return m_intProcessID; }
            set { SetValue(ref m_intProcessID, value, "ProcessID", true); }
        }

        public int? ItemReservationID
        {
            get { return m_intItemReservationID; }
            set { SetValue(ref m_intItemReservationID, value, "ItemReservationID", true); }
        }

        public int MarkID
        {
            get { return m_intMarkID; }
            set { SetValue(ref m_intMarkID, value, "MarkID", true); }
        }

        public int ContractID
        {
            get { return m_intContractID; }
            set { SetValue(ref m_intContractID, value, "ContractID", true); }
        }

        public int? PhaseID
        {
            get { return m_intPhaseID; }
            set { SetValue(ref m_intPhaseID, value, "PhaseID", true); }
        }

        public int Quantity
        {
            get { return m_intQuantity; }
            set { SetValue(ref m_intQuantity, value, "Quantity", true); }
        }

        public string ContractName
        {
            get { return m_strContractName; }
            set { SetValue(ref m_strContractName, value, "ContractName", true); }
        }

        public string Bundle
        {
            get { return m_strBundle; }
            set { SetValue(ref m_strBundle, value, "Bundle", true); }
        }

        public string Phase
        {
            get { return m_strPhase; }
            set { SetValue(ref m_strPhase, value, "Phase", true); }
        }

        public string MarkName
        {
            get { return m_strMarkName; }
            set { SetValue(ref m_strMarkName, value, "MarkName", true); }
        }

        public string ProcessName
        {
            get { return m_strProcessName; }
            set { SetValue(ref m_strProcessName, value, "ProcessName", true); }
        }

        public string Description
        {
            get { return m_strDescription; }
            set { SetValue(ref m_strDescription, value, "Description", true); }
        }

        public double? Length
        {
            get { return m_dblLength; }
            set { SetValue(ref m_dblLength, value, "Length", true); }
        }

        public string Notes
        {
            get { return m_strNotes; }
            set { SetValue(ref m_strNotes, value, "Notes", true); }
        }

        public DateTime? StartTime
        {
            get { return m_dtStartTime; }
            set { SetValue(ref m_dtStartTime, value, "StartTime", true); }
        }

        public bool Selected
        {
            get { return m_blnSelected; }
            // Selected is the only setter that passes false as the last SetValue argument; all the
            // other setters pass true.
            set { SetValue(ref m_blnSelected, value, "Selected", false); }
        }

        public Job()
        { }

        /// <summary>
        /// Writes the backing fields directly, so no SetValue logic runs while the job is built;
        /// Selected is not in the source model and starts false.
        /// </summary>
        public Job(SyveTro.Models.Job jJob)
        {
            m_intProductionWorkOrderProcessID = jJob.ProductionWorkOrderProcessID;
            m_intProductionWorkOrderContractID = jJob.ProductionWorkOrderContractID;
            m_intProductionWorkOrderID = jJob.ProductionWorkOrderID;
            m_intProcessID = jJob.ProcessID;
            m_intItemReservationID = jJob.ItemReservationID;
            m_intMarkID = jJob.MarkID;
            m_intContractID = jJob.ContractID;
            m_intPhaseID = jJob.PhaseID;

            m_intQuantity = jJob.Quantity;

            m_strContractName = jJob.ContractName;
            m_strBundle = jJob.Bundle;
            m_strPhase = jJob.Phase;
            m_strMarkName = jJob.MarkName;
            m_strProcessName = jJob.ProcessName;
            m_strDescription = jJob.Description;
            m_strNotes = jJob.Notes;
            m_dblLength = jJob.Length;
            m_dtStartTime = jJob.StartTime;
        }

        /// <summary>
        /// Same conversion as LoadListFromWebService but into an ObservableCollection for binding;
        /// source order is kept, and a null list throws when the loop starts.
        /// </summary>
        public static ObservableCollection<Job> LoadFromWebService(List<SyveTro.Models.Job> lstSource)
        {
            ObservableCollection<Job> ocResult = new ObservableCollection<Job>();

            foreach (SyveTro.Models.Job jSource in lstSource)
            {
                ocResult.Add(new Job(jSource));
            }

            return ocResult;
        }

        public static List<Job> LoadListFromWebService(List<SyveTro.Models.Job> lstSource)
        {
            List<Job> lstResult = new List<Job>();

            foreach (SyveTro.Models.Job jSource in lstSource)
            {
                lstResult.Add(new Job(jSource));
            }

            return lstResult;
        }

        /// <summary>
        /// Inverse of the load helpers: each job goes through ToWebService in collection order, so
        /// Selected is dropped and StartTime is carried.
        /// </summary>
        public static List<SyveTro.Models.Job> SaveForWebService(ObservableCollection<Job> ocSource)
        {
            List<SyveTro.Models.Job> lstResult = new List<SyveTro.Models.Job>();

            foreach (Job jSource in ocSource)
            {
                lstResult.Add(jSource.ToWebService());
            }

            return lstResult;
        }

        /// <summary>
        /// Orders by ContractName, Bundle, Phase and MarkName with string.Compare, where null sorts
        /// before any string, then by ProcessID, then by ItemReservationID. For example, two jobs
        /// equal in the four names with ProcessID 3 and 5 return -1 before reservations are looked
        /// at. The other job is dereferenced without a null check, so it must be non-null.
        /// </summary>
        public int CompareTo(Job other)
        {
            int intCompare = string.Compare(m_strContractName, other.m_strContractName);
            if (intCompare != 0)
            {
                return intCompare;
            }

            intCompare = string.Compare(m_strBundle, other.m_strBundle);
            if (intCompare != 0)
            {
                return intCompare;
            }

            intCompare = string.Compare(m_strPhase, other.m_strPhase);
            if (intCompare != 0)
            {
                return intCompare;
            }

            intCompare = string.Compare(m_strMarkName, other.m_strMarkName);
            if (intCompare != 0)
            {
                return intCompare;
            }

            if (m_intProcessID < other.m_intProcessID)
            {
                return -1;
            }
            if (m_intProcessID > other.m_intProcessID)
            {
                return 1;
            }

            // Reservations break a tie only when both jobs have one; if either is null the jobs
            // compare equal (0), so the relative order of a reserved job and an unreserved one is
            // left to the sort algorithm.
            if (m_intItemReservationID != null && other.m_intItemReservationID != null)
            {
                if (m_intItemReservationID < other.m_intItemReservationID)
                {
                    return -1;
                }
                if (m_intItemReservationID > other.m_intItemReservationID)
                {
                    return 1;
                }
            }

            return 0;
        }

        /// <summary>
        /// Copies the fields directly so no change notifications fire on the new job; StartTime
        /// and Selected are not copied and stay at their defaults.
        /// </summary>
        public Job Duplicate()
        {
            // Duplicate copies exactly the fields Match compares, plus Quantity, which Match does
            // not compare, so a fresh duplicate always Matches its source.
            Job jJob = new Job
            {
                m_intProductionWorkOrderProcessID = m_intProductionWorkOrderProcessID,
                m_intQuantity = m_intQuantity,
                m_strContractName = m_strContractName,
                m_strBundle = m_strBundle,
                m_strPhase = m_strPhase,
                m_strMarkName = m_strMarkName,
                m_strProcessName = m_strProcessName,
                m_strDescription = m_strDescription,
                m_strNotes = m_strNotes,
                m_dblLength = m_dblLength,

                m_intProductionWorkOrderContractID = m_intProductionWorkOrderContractID,
                m_intProductionWorkOrderID = m_intProductionWorkOrderID,
                m_intProcessID = m_intProcessID,
                m_intItemReservationID = m_intItemReservationID,
                m_intMarkID = m_intMarkID,
                m_intContractID = m_intContractID,
                m_intPhaseID = m_intPhaseID
            };

            return jJob;
        }

        /// <summary>
        /// Equality test over identity, text and length fields; Quantity, StartTime and Selected
        /// are ignored, so two jobs differing only in those still match. String == compares by
        /// value and nullable == treats two nulls as equal. The argument must be non-null.
        /// </summary>
        public bool Match(Job jJob)
        {
            return (
                jJob.m_intProductionWorkOrderProcessID == m_intProductionWorkOrderProcessID &&
                jJob.ContractName == m_strContractName &&
                jJob.Bundle == m_strBundle &&
                jJob.Phase == m_strPhase &&
                jJob.MarkName == m_strMarkName &&
                jJob.ProcessName == m_strProcessName &&
                jJob.Description == m_strDescription &&
                jJob.Notes == m_strNotes &&
                jJob.Length == m_dblLength &&

                jJob.m_intProductionWorkOrderContractID == m_intProductionWorkOrderContractID &&
                jJob.m_intProductionWorkOrderID == m_intProductionWorkOrderID &&
                jJob.m_intProcessID == m_intProcessID &&
                jJob.m_intItemReservationID == m_intItemReservationID &&
                jJob.m_intMarkID == m_intMarkID &&
                jJob.m_intContractID == m_intContractID &&
                jJob.m_intPhaseID == m_intPhaseID
                );
        }

        /// <summary>
        /// Builds a new SyveTro job from the backing fields; every field except Selected is sent,
        /// including StartTime, which Duplicate does not copy.
        /// </summary>
        public SyveTro.Models.Job ToWebService()
        {
            return new SyveTro.Models.Job
            {
                ProductionWorkOrderProcessID = m_intProductionWorkOrderProcessID,
                ProductionWorkOrderContractID = m_intProductionWorkOrderContractID,
                ProductionWorkOrderID = m_intProductionWorkOrderID,
                ProcessID = m_intProcessID,
                ItemReservationID = m_intItemReservationID,
                MarkID = m_intMarkID,
                ContractID = m_intContractID,
                PhaseID = m_intPhaseID,
                Quantity = m_intQuantity,
                ContractName = m_strContractName,
                Bundle = m_strBundle,
                Phase = m_strPhase,
                MarkName = m_strMarkName,
                ProcessName = m_strProcessName,
                Description = m_strDescription,
                Notes = m_strNotes,
                Length = m_dblLength,
                StartTime = m_dtStartTime,
            };
        }

    }
}
