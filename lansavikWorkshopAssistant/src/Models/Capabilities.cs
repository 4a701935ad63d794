/*
 * Holds the seven feature switches as bindable booleans, raising PropertyChanged only when a value
 * really changes; Update copies a fresh set from the web service model.
 */
using System.ComponentModel;

namespace lansavik.WorkshopAssistant.Models
{
    public class Capabilities: INotifyPropertyChanged
    {
        /// <summary>
        /// Until Update runs, document viewer and job assistant start enabled and the other five
        /// start disabled.
        /// </summary>
        private bool m_blnDocumentViewer = true;
        private bool m_blnJobAssistant = true;
        private bool m_blnTimesheets = false;
        private bool m_blnDeliveries = false;
        private bool m_blnProductionPhotos = false;
        private bool m_blnLoadings = false;
        private bool m_blnAddresses = false;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool DocumentViewer { get { return m_blnDocumentViewer; } set { SetValue(ref m_blnDocumentViewer, value, nameof(DocumentViewer)); } }
        public bool JobAssistant { get { return m_blnJobAssistant; } set { SetValue(ref m_blnJobAssistant, value, nameof(JobAssistant)); } }
        public bool Timesheets { get { return m_blnTimesheets; } set { SetValue(ref m_blnTimesheets, value, nameof(Timesheets)); } }
        public bool Deliveries { get { return m_blnDeliveries; } set { SetValue(ref m_blnDeliveries, value, nameof(Deliveries)); } }
        public bool ProductionPhotos { get { return m_blnProductionPhotos; } set { SetValue(ref m_blnProductionPhotos, value, nameof(ProductionPhotos)); } }
        public bool Loadings { get { return m_blnLoadings; } set { SetValue(ref m_blnLoadings, value, nameof(Loadings)); } }
        public bool Addresses { get { return m_blnAddresses; } set { SetValue(ref m_blnAddresses, value, nameof(Addresses)); } }

        /// <summary>
        /// Compares with object.Equals, so setting the same value raises nothing; returns whether
        /// the store changed.
        /// </summary>
        private bool SetValue<T>(ref T tStore, T tValue, string strProperty)
        {
            if (!object.Equals(tStore, tValue))
            {
                tStore = tValue;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(strProperty));
                return true;
            }
            return false;
        }

        /// <summary>
        /// Assigns through the property setters, so only the switches whose value differs raise
        /// PropertyChanged; for example, if only Timesheets goes from false to true, a single event
        /// fires.
        /// </summary>
        public void Update(SyveTro.Models.Capabilities cCaps)
        {
            DocumentViewer = cCaps.DocumentViewer;
            JobAssistant = cCaps.JobAssistant;
            Timesheets = cCaps.Timesheets;
            Deliveries = cCaps.Deliveries;
            ProductionPhotos = cCaps.ProductionPhotos;
            Loadings = cCaps.Loadings;
            Addresses = cCaps.Addresses;
        }
    }
}
