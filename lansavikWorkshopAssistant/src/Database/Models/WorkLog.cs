/*
 * Holds one work log entry as exchanged with the web service and tells bound views when its values
 * change. The class is not a database row: it raises PropertyChanged through its own SetValue, and
 * only when a value actually differs. LoadFromWebService and the copying constructor build entries
 * from service objects, UpdateFromWebService refreshes an existing entry through its setters, and
 * ToWebService builds a new service object from the fields. Hours is derived from the start and
 * finish times, so changing either one also announces Hours.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

using SyveTro.Models;

namespace lansavik.WorkshopAssistant.Database.Models
{
    public class WorkLog : INotifyPropertyChanged
    {
        /// <summary>
        /// ID, WorkOrderID, ProductionWorkOrderProcessID and FinishDateTime may be null, and a null
        /// value is carried through unchanged in both directions.
        /// </summary>
        private int? m_intID;
        private int m_intEmployeeID;
        private int m_intRateID;
        private int m_intCostCodeID;
        private int m_intContractID;
        private int m_intProcessID;
        private int? m_intWorkOrderID;
        private int? m_intProductionWorkOrderProcessID;
        private DateTime m_dtStartDateTime;
        private DateTime? m_dtFinishDateTime;

        public event PropertyChangedEventHandler PropertyChanged;


        public int? ID
        {
            get { return m_intID; }
            // The setter is private, so ID changes only through the constructors or
            // UpdateFromWebService.
            private set { SetValue<int?>(ref m_intID, value, nameof(ID)); }
        }

        public int EmployeeID
        {
            get { return m_intEmployeeID; }
            set { SetValue<int>(ref m_intEmployeeID, value, nameof(EmployeeID)); }
        }

        public int RateID
        {
            get { return m_intRateID; }
            set { SetValue<int>(ref m_intRateID, value, nameof(RateID)); }
        }

        public int CostCodeID
        {
            get { return m_intCostCodeID; }
            set { SetValue<int>(ref m_intCostCodeID, value, nameof(CostCodeID)); }
        }

        public int ContractID
        {
            get { return m_intContractID; }
            set { SetValue<int>(ref m_intContractID, value, nameof(ContractID)); }
        }

        public int ProcessID
        {
            get { return m_intProcessID; }
            set { SetValue<int>(ref m_intProcessID, value, nameof(ProcessID)); }
        }

        public int? WorkOrderID
        {
            get { return m_intWorkOrderID; }
            set { SetValue<int?>(ref m_intWorkOrderID, value, nameof(WorkOrderID)); }
        }

        public int? ProductionWorkOrderProcessID
        {
            get { return m_intProductionWorkOrderProcessID; }
            set { SetValue<int?>(ref m_intProductionWorkOrderProcessID, value, nameof(ProductionWorkOrderProcessID)); }
        }

        public DateTime StartDateTime
        {
            get { return m_dtStartDateTime; }
            // SetValue returns true only on a real change, so Hours is announced only when the
            // start time actually moves.
            set { if (SetValue<DateTime>(ref m_dtStartDateTime, value, nameof(StartDateTime))) NotifyPropertyChanged(nameof(Hours)); }
        }

        public DateTime? FinishDateTime
        {
            get { return m_dtFinishDateTime; }
            // Clearing or setting the finish time also announces Hours, which depends on it.
            set { if (SetValue<DateTime?>(ref m_dtFinishDateTime, value, nameof(FinishDateTime))) NotifyPropertyChanged(nameof(Hours)); }
        }

        public TimeSpan Hours
        {
            // The result is finish minus start, with no clamping. Start 08:00 and finish 12:30
            // give 04:30. With no finish the result is zero. A finish earlier than the start gives
            // a negative span.
            get { return (m_dtFinishDateTime.HasValue) ? (m_dtFinishDateTime.Value - m_dtStartDateTime) : TimeSpan.Zero; }
        }

        public WorkLog()
        {

        }

        /// <summary>
        /// Fields are assigned directly, so construction raises no PropertyChanged events.
        /// </summary>
        public WorkLog(int? intID, int intEmployeeID, int intRateID, int intCostCodeID, int intContractID, int intProcessID, int? intWorkOrderID, int? intProductionWorkOrderProcessID, DateTime dtStartDateTime, DateTime? dtFinishDateTime)
        {
            m_intID                            = intID;
            m_intEmployeeID                    = intEmployeeID;
            m_intRateID                        = intRateID;
            m_intCostCodeID                    = intCostCodeID;
            m_intContractID                    = intContractID;
            m_intProcessID                     = intProcessID;
            m_intWorkOrderID                   = intWorkOrderID;
            m_intProductionWorkOrderProcessID  = intProductionWorkOrderProcessID;
            m_dtStartDateTime                  = dtStartDateTime;
            m_dtFinishDateTime                 = dtFinishDateTime;
        }

        /// <summary>
        /// Copies every field from the service object directly, raising no events.
        /// </summary>
        public WorkLog(SyveTro.Models.WorkLog wlWorkLog)
        {
            m_intID                            = wlWorkLog.ID;
            m_intEmployeeID                    = wlWorkLog.EmployeeID;
            m_intRateID                        = wlWorkLog.RateID;
            m_intCostCodeID                    = wlWorkLog.CostCodeID;
            m_intContractID                    = wlWorkLog.ContractID;
            m_intProcessID                     = wlWorkLog.ProcessID;
            m_intWorkOrderID                   = wlWorkLog.WorkOrderID;
            m_intProductionWorkOrderProcessID  = wlWorkLog.ProductionWorkOrderProcessID;
            m_dtStartDateTime                  = wlWorkLog.StartDateTime;
            m_dtFinishDateTime                 = wlWorkLog.FinishDateTime;
        }

        /// <summary>
        /// Each assignment goes through a setter, so only fields whose values differ raise
        /// PropertyChanged. A changed start or finish time raises Hours as well. Copying an
        /// identical entry raises nothing.
        /// </summary>
        public void UpdateFromWebService(SyveTro.Models.WorkLog wlWorkLog)
        {
            ID                            = wlWorkLog.ID;
            EmployeeID                    = wlWorkLog.EmployeeID;
            RateID                        = wlWorkLog.RateID;
            CostCodeID                    = wlWorkLog.CostCodeID;
            ContractID                    = wlWorkLog.ContractID;
            ProcessID                     = wlWorkLog.ProcessID;
            WorkOrderID                   = wlWorkLog.WorkOrderID;
            ProductionWorkOrderProcessID  = wlWorkLog.ProductionWorkOrderProcessID;
            StartDateTime                 = wlWorkLog.StartDateTime;
            FinishDateTime                = wlWorkLog.FinishDateTime;
        }

        /// <summary>
        /// Builds a new service object from the current fields on each call, so later edits to this
        /// entry do not reach an object already returned.
        /// </summary>
        public SyveTro.Models.WorkLog ToWebService()
        {
            return new SyveTro.Models.WorkLog()
            {
                ID                            = m_intID,
                EmployeeID                    = m_intEmployeeID,
                RateID                        = m_intRateID,
                CostCodeID                    = m_intCostCodeID,
                ContractID                    = m_intContractID,
                ProcessID                     = m_intProcessID,
                WorkOrderID                   = m_intWorkOrderID,
                ProductionWorkOrderProcessID  = m_intProductionWorkOrderProcessID,
                StartDateTime                 = m_dtStartDateTime,
                FinishDateTime                = m_dtFinishDateTime
            };
        }

        /// <summary>
        /// Returns a new collection with one fresh WorkLog per source item, in source order. An
        /// empty list gives an empty collection, and a null list throws NullReferenceException in
        /// the foreach.
        /// </summary>
        public static ObservableCollection<WorkLog> LoadFromWebService(List<SyveTro.Models.WorkLog> lstSource)
        {
            var result = new ObservableCollection<WorkLog>();

            foreach (SyveTro.Models.WorkLog tmp in lstSource)
            {
                result.Add(new WorkLog(tmp));
            }

            return result;
        }

        private bool SetValue<T>(ref T tStore, T tNewVal, string strPropertyName)
        {
            // object.Equals treats two nulls as equal. For example, setting FinishDateTime to null
            // when it is already null stores nothing, raises nothing and returns false.
            if (!object.Equals(tStore, tNewVal)) // Only raise the event when the values of the properties actually change.
            {
                tStore = tNewVal;
                // The backing field is updated before the event is raised, so handlers read the
                // new value.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(strPropertyName));

                return true;
            }

            return false;
        }


        /// <summary>
        /// A null name is the INotifyPropertyChanged convention for "all properties changed". Here
        /// it is only called with Hours.
        /// </summary>
        private void NotifyPropertyChanged(string strPropertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(strPropertyName));
        }
    }
}
