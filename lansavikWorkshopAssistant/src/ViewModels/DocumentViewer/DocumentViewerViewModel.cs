using System;
using System.Threading.Tasks;
using Xamarin.Forms;

using SyveTro.Models;
using lansavik.WorkshopAssistant.Helpers;
using lansavik.WorkshopAssistant.Server;

namespace lansavik.WorkshopAssistant.ViewModels.DocumentViewer
{
    /// <summary>
    /// View model to the Document Viewer page
    /// </summary>
    public class DocumentViewerViewModel : BaseViewModel
    {
        #region Private Variables

        /// <summary>
        /// The selected document
        /// </summary>
        private DocumentDetails m_ddSelectedDocument;

        /// <summary>
        /// The document data
        /// </summary>
        private byte[] m_abytPdfDocument;

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the selected document
        /// </summary>
        public DocumentDetails SelectedDocument
        {
            get => m_ddSelectedDocument;
            private set
            {
                m_ddSelectedDocument = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Gets the data stream
        /// </summary>
        public byte[] PdfDocument
        {
            get => m_abytPdfDocument;
            set
            {
                m_abytPdfDocument = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Gets the save command
        /// </summary>
        public Command SaveCommand { get; }
        #endregion

        #region Initialize

        /// <summary>
        /// Initialize the data for this instance
        /// </summary>
        protected override async void Init(object initData)
        {
            DocumentDetails ddSelected = initData as DocumentDetails;
            if (ddSelected != null)
            {
                // Save selected document
                SelectedDocument = ddSelected;

                // Download the document
                bool blnDownloadSuccess = await DownloadDocument(ddSelected);
            }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public DocumentViewerViewModel()
        {
            SaveCommand = new Command(DoSave);
        }

        #endregion

        #region Command Handlers

        /// <summary>
        /// Handle user query for saving
        /// </summary>
        private async void DoSave()
        {
            try
            {
                SetLoadingRunning("Saving document...");
                // The prompt is shown while the saving indicator is already running; the answer
                // picks whether the server gives the upload a new revision code.
                bool blnNewRevision = await DisplayAlert("Save Document", "Do you want to update the document revision code?", "Yes, update code", "No, use existing");

                using (WebService wsService = await WebService.Create())
                {
                    // The current PdfDocument bytes are uploaded against the document and revision
                    // the page holds; the server's answer names the revision now stored, which the
                    // next save updates.
                    SelectedDocument = await wsService.DocumentUpdateAsync(m_ddSelectedDocument.DocumentID, m_ddSelectedDocument.DocumentRevisionID, blnNewRevision, PdfDocument);
                }
                SetLoadingComplete();
            }
            catch (Exception e)
            {
                SetLoadingComplete();
                await DisplayAlert("Error", "There was an error uploading document to the server.\n\n" + e.Message, "OK");
            }
        }
        #endregion

        #region Download Document

        /// <summary>
        /// Download a document
        /// </summary>
        private async Task<bool> DownloadDocument(DocumentDetails ddDetails)
        {
            try
            {
                SetLoadingRunning("Downloading document...");
                byte[] bytDownload;
                using (WebService wsService = await WebService.Create())
                {
                    bytDownload = await wsService.DocumentDownloadAsync(ddDetails.DocumentID);
                }
                // The document is set only after the download finishes and the service is
                // disposed, so a failed download keeps the old data.
                PdfDocument = bytDownload;
                SetLoadingComplete();
                return true;
            }
            catch (Exception e)
            {
                SetLoadingComplete();
                await DisplayAlert("Error", "There was an error downloading this document.\n\n" + e.Message, "OK");
                return false;
            }
        }
        #endregion
    }
}
