/*
 * Shows a PDF from the bound view model in a PDF viewer control and writes edits back when the
 * user saves. When the binding context changes, the view drops its subscription to the old view
 * model, subscribes to the new one and loads its PdfDocument bytes. Later changes to that property
 * reload the viewer. On save, the viewer's stream is copied into PdfDocument and then SaveCommand
 * runs.
 */
using System;
using System.ComponentModel;
using System.IO;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Syncfusion.SfPdfViewer.XForms;

using lansavik.WorkshopAssistant.ViewModels.DocumentViewer;

namespace lansavik.WorkshopAssistant.Views.DocumentViewer
{
    [XamlCompilation ( XamlCompilationOptions.Compile )]
    public partial class DocumentViewerView
    : BaseView
    {
        #region Instance variables
        /// <summary>
        /// Kept so the PropertyChanged handler can be detached from this same instance when the
        /// binding context changes.
        /// </summary>
        private DocumentViewerViewModel m_dvvmViewModel;

        /// <summary>
        /// Owned by the view and kept open while the viewer shows it; LoadDocument disposes it
        /// before replacing or clearing it.
        /// </summary>
        private MemoryStream m_msPdfDocument;
        #endregion

        #region Constructors
        public DocumentViewerView ( )
        {
            InitializeComponent ( );

            // Of the toolbar items set here, only save is left visible.
            spvViewer.Toolbar.SetToolbarItemVisibility ( "bookmark", false );
            spvViewer.Toolbar.SetToolbarItemVisibility ( "continuous-pages", false );
            spvViewer.Toolbar.SetToolbarItemVisibility ( "page-by-page", false );
            spvViewer.Toolbar.SetToolbarItemVisibility ( "page-entry", false );
            spvViewer.Toolbar.SetToolbarItemVisibility ( "page-count", false );
            spvViewer.Toolbar.SetToolbarItemVisibility ( "previous-page", false );
            spvViewer.Toolbar.SetToolbarItemVisibility ( "next-page", false );
            spvViewer.Toolbar.SetToolbarItemVisibility ( "search", false );
            spvViewer.Toolbar.SetToolbarItemVisibility ( "search-bar", false );
            spvViewer.Toolbar.SetToolbarItemVisibility ( "save", true );
            spvViewer.Toolbar.SetToolbarItemVisibility ( "print", false );
        }
        #endregion

        #region Methods
        protected override void OnBindingContextChanged ( )
        {
            base.OnBindingContextChanged ( );

            // Detaching first keeps an old view model from still reloading this view, and keeps
            // one handler from being added twice.
            if ( m_dvvmViewModel != null )
            {
                m_dvvmViewModel.PropertyChanged -= m_dvvmViewModel_PropertyChanged;
            }

            m_dvvmViewModel = BindingContext as DocumentViewerViewModel;

            if ( m_dvvmViewModel != null )
            {
                m_dvvmViewModel.PropertyChanged += m_dvvmViewModel_PropertyChanged;

                LoadDocument ( m_dvvmViewModel.PdfDocument );
            }
            else
            {
                // A context that is not a DocumentViewerViewModel clears the viewer.
                LoadDocument ( null );
            }
        }

        private void m_dvvmViewModel_PropertyChanged ( Object sender, PropertyChangedEventArgs e )
        {
            if ( e.PropertyName == nameof ( DocumentViewerViewModel.PdfDocument ) )
            {
                LoadDocument ( m_dvvmViewModel.PdfDocument );
            }
        }

        private void spvViewer_DocumentSaveInitiated ( Object sender, DocumentSaveInitiatedEventArgs args )
        {
            // With no view model, or when the command cannot run, the edited stream is not copied.
            if ( m_dvvmViewModel != null && m_dvvmViewModel.SaveCommand.CanExecute ( null ) )
            {
                using ( MemoryStream msMemoryStream = new MemoryStream ( ) )
                {
                    // Rewinding makes CopyTo read the whole document rather than from wherever the
                    // viewer left the position.
                    args.SaveStream.Position = 0;
                    args.SaveStream.CopyTo ( msMemoryStream );

                    // The bytes are stored before Execute so the command works on the edited
                    // document.
                    m_dvvmViewModel.PdfDocument = msMemoryStream.ToArray ( );
                }

                m_dvvmViewModel.SaveCommand.Execute ( null );
            }
        }

        private void LoadDocument ( Byte[ ] abytDocument )
        {
            if ( abytDocument != null )
            {
                if ( m_msPdfDocument != null )
                {
                    m_msPdfDocument.Dispose ( );
                    m_msPdfDocument = null;
                }

                m_msPdfDocument = new MemoryStream ( abytDocument );

                spvViewer.LoadDocument ( m_msPdfDocument );
            }
            else
            {
                if ( m_msPdfDocument != null )
                {
                    m_msPdfDocument.Dispose ( );
                    m_msPdfDocument = null;
                }

                // The field is null here, so this passes null to the viewer.
                spvViewer.LoadDocument ( m_msPdfDocument );
            }
        }
        #endregion
    }
}
