/*
 * Shows a PDF given as a byte array in the Syncfusion viewer spvViewer and keeps its annotations
 * in sync with a JSON string, both exposed as two-way bindable properties. Setting PdfFile copies
 * the bytes into a MemoryStream and starts an asynchronous load. When the viewer raises
 * DocumentLoaded, that stream is released and the stored Annotations JSON is imported. Every
 * annotation add, edit, move, resize or remove event exports the viewer's annotations back into
 * Annotations, with m_blnIgnoreEvents stopping that write from being imported again.
 */
using Syncfusion.Pdf.Parsing;
using Syncfusion.SfPdfViewer.XForms;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace lansavik.WorkshopAssistant.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PdfViewer : ContentView
    {
        /// <summary>
        /// Two-way byte array property, default null; each new value goes through OnPdfFileChanged.
        /// </summary>
        public static BindableProperty PdfFileProperty = BindableProperty.Create(nameof(PdfFile), typeof(byte[]), typeof(PdfViewer), null, BindingMode.TwoWay, null, OnPdfFileChanged);
        /// <summary>
        /// True only while DocumentChanged writes Annotations, so the change callbacks skip work
        /// the control itself caused.
        /// </summary>
        private bool m_blnIgnoreEvents = false;
        /// <summary>
        /// Holds the stream of the document being loaded; it is non-null only from LoadPdfFile
        /// until spvViewer_DocumentLoaded releases it.
        /// </summary>
        private MemoryStream m_msPdfFile = null;
        /// <summary>
        /// Annotations in the viewer's JSON export format, default empty string.
        /// </summary>
        public static BindableProperty AnnotationsProperty = BindableProperty.Create(nameof(Annotations), typeof(string), typeof(PdfViewer), string.Empty, BindingMode.TwoWay, null, OnAnnotationsChanged);


        public PdfViewer()
        {
            InitializeComponent();
        }

        private static void OnPdfFileChanged(BindableObject bindable, object oldValue, object newValue)
        {
            PdfViewer pdfviewerControl = bindable as PdfViewer;
            if (pdfviewerControl != null)
            {
                // Null or zero-length arrays are ignored, so the previously shown document stays.
                if (newValue is byte[] bytPdfFile && bytPdfFile != null && bytPdfFile.Length > 0 && !pdfviewerControl.m_blnIgnoreEvents)
                {
                    pdfviewerControl.LoadPdfFile(bytPdfFile);

                }
            }
        }

        private static void OnAnnotationsChanged(BindableObject bindable, object oldValue, object newValue)
        {
            PdfViewer pdfviewerControl = bindable as PdfViewer;
            if (pdfviewerControl != null)
            {
                // An empty string is not filtered out here, unlike in spvViewer_DocumentLoaded.
                if (newValue is string strAnnotations && strAnnotations != null && !pdfviewerControl.m_blnIgnoreEvents)
                {
                    pdfviewerControl.LoadAnnotations(strAnnotations);
                }
            }
        }

        public byte[] PdfFile
        {
            set { SetValue(PdfFileProperty, value); }
            get { return (byte[])GetValue(PdfFileProperty); }
        }

        public string Annotations
        {
            set { SetValue(AnnotationsProperty, value); }
            get { return (string)GetValue(AnnotationsProperty);}
        }

        private async void LoadPdfFile(byte[] abytPdfFile)
        {
            // A stream still held means an earlier load has not reached DocumentLoaded yet, so the
            // viewer is unloaded and detached from it before it is disposed.
            if (m_msPdfFile != null)
            {
                spvViewer.Unload();
                spvViewer.InputFileStream = null;
                m_msPdfFile.Dispose();
                m_msPdfFile = null;
            }


            m_msPdfFile = new MemoryStream(abytPdfFile);

            // Only one task is in this array.
            Task[] atskTasks = { SetPdfStream(m_msPdfFile) };

            // Awaits LoadDocumentAsync without blocking the calling thread; the load completes
            // after this returns.
            await Task.WhenAll(atskTasks);
        }
        private async Task SetPdfStream(Stream sStream)
        {
            CancellationTokenSource cancelToken = new CancellationTokenSource();
            await spvViewer.LoadDocumentAsync(sStream, cancelToken);
        }

        private void LoadAnnotations(string strAnnotations)
        {
            using (var ms = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(strAnnotations)))
            {
                spvViewer.ImportAnnotations(ms, AnnotationDataFormat.Json);
            }
        }

        private string SaveAnnotations()
        {
            byte[] outBytes;
            // Rewinding first makes the copy start at the first byte, whatever position the export
            // left.
            using (var memoryStream = spvViewer.ExportAnnotations(Syncfusion.Pdf.Parsing.AnnotationDataFormat.Json))
            {
                using (var ms = new MemoryStream())
                {
                    memoryStream.Position = 0;
                    memoryStream.CopyTo(ms);

                    outBytes = ms.ToArray();
                }
            }
            // UTF-8 matches the encoding LoadAnnotations uses, so the string round-trips through
            // import and export.
            return System.Text.Encoding.UTF8.GetString(outBytes);
        }


        private void DocumentChanged()
        {
            if (!m_blnIgnoreEvents)
            {
                m_blnIgnoreEvents = true;

                // This assignment fires OnAnnotationsChanged, which sees the flag and does not
                // re-import the JSON just exported.
                Annotations = SaveAnnotations();

                m_blnIgnoreEvents = false;
            }
        }
        private void spvViewer_DocumentLoaded(object sender, EventArgs args)
        {

            // The document is loaded, so the input stream is detached and disposed.
            if (m_msPdfFile != null)
            {
                spvViewer.InputFileStream = null;
                m_msPdfFile.Dispose();
                m_msPdfFile = null;
            }

            // Annotations set before or during the load are applied to the newly loaded document
            // here.
            if (Annotations != null && Annotations.Length > 0)
            {
                LoadAnnotations(Annotations);
            }
        }


        /// <summary>
        /// Each annotation event handler below only forwards to DocumentChanged.
        /// </summary>
        private void spvViewer_FreeTextAnnotationAdded(object sender, FreeTextAnnotationAddedEventArgs args)
        {
            DocumentChanged();
        }

        private void spvViewer_FreeTextAnnotationEdited(object sender, FreeTextAnnotationEditedEventArgs args)
        {
            DocumentChanged();
        }

        private void spvViewer_FreeTextAnnotationMovedOrResized(object sender, FreeTextAnnotationMovedOrResizedEventArgs args)
        {
            DocumentChanged();
        }

        private void spvViewer_FreeTextAnnotationRemoved(object sender, FreeTextAnnotationRemovedEventArgs args)
        {
            DocumentChanged();
        }

        private void spvViewer_ShapeAnnotationAdded(object sender, ShapeAnnotationAddedEventArgs args)
        {
            DocumentChanged();
        }

        private void spvViewer_ShapeAnnotationEdited(object sender, ShapeAnnotationEditedEventArgs args)
        {
            DocumentChanged();
        }

        private void spvViewer_ShapeAnnotationRemoved(object sender, ShapeAnnotationRemovedEventArgs args)
        {
            DocumentChanged();
        }

        private void spvViewer_StampAnnotationAdded(object sender, StampAnnotationAddedEventArgs e)
        {
            DocumentChanged();
        }

        private void spvViewer_StampAnnotationMovedOrResized(object sender, StampAnnotationMovedOrResizedEventArgs e)
        {
            DocumentChanged();
        }

        private void spvViewer_StampAnnotationRemoved(object sender, StampAnnotationRemovedEventArgs e)
        {
            DocumentChanged();
        }
    }
}
