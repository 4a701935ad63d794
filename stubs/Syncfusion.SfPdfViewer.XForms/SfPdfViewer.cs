// Stand-in for the Syncfusion.Xamarin.SfPdfViewer package, which NuGet does not serve here.
// Drawing pages and the annotation tools are the renderer's part, so this view holds the loaded
// document's bytes and its annotations (a JSON array of annotation objects, imported and exported
// as JSON), the toolbar items' visibility, and raises the events the app handles. The phone adds
// annotations through AddAnnotation and presses the toolbar's Save button through TapSaveButton.
// Where the real viewer saves annotations as PDF objects in an incremental update, this one appends
// them to the saved bytes as one PDF comment line ("%SfPdfViewer-Annotations [JSON]"), and reads
// that line back as the document's annotations when such a saved document is loaded again.
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Syncfusion.Pdf.Parsing;
using Xamarin.Forms;

namespace Syncfusion.SfPdfViewer.XForms
{
    public class SfPdfViewer : View
    {
        public static readonly BindableProperty InputFileStreamProperty = BindableProperty.Create(nameof(InputFileStream), typeof(Stream), typeof(SfPdfViewer), null,
            propertyChanged: (b, o, n) => { if (n != null) ((SfPdfViewer)b).LoadDocument((Stream)n); });
        public static readonly BindableProperty BookmarkNavigationEnabledProperty = BindableProperty.Create(nameof(BookmarkNavigationEnabled), typeof(bool), typeof(SfPdfViewer), true);

        private const string AnnotationsComment = "\n%SfPdfViewer-Annotations ";

        private JArray m_jaAnnotations = new JArray();
        private byte[] m_abytBody;   // the loaded bytes without a saved annotations comment

        public event EventHandler DocumentLoaded;
        public event EventHandler<DocumentSaveInitiatedEventArgs> DocumentSaveInitiated;
        public event EventHandler<FreeTextAnnotationAddedEventArgs> FreeTextAnnotationAdded;
        public event EventHandler<ShapeAnnotationAddedEventArgs> ShapeAnnotationAdded;
        public event EventHandler<StampAnnotationAddedEventArgs> StampAnnotationAdded;

        // Raised by the editing tools on the drawn page, which this stand-in does not have.
#pragma warning disable CS0067
        public event EventHandler<FreeTextAnnotationEditedEventArgs> FreeTextAnnotationEdited;
        public event EventHandler<FreeTextAnnotationMovedOrResizedEventArgs> FreeTextAnnotationMovedOrResized;
        public event EventHandler<FreeTextAnnotationRemovedEventArgs> FreeTextAnnotationRemoved;
        public event EventHandler<ShapeAnnotationEditedEventArgs> ShapeAnnotationEdited;
        public event EventHandler<ShapeAnnotationRemovedEventArgs> ShapeAnnotationRemoved;
        public event EventHandler<StampAnnotationMovedOrResizedEventArgs> StampAnnotationMovedOrResized;
        public event EventHandler<StampAnnotationRemovedEventArgs> StampAnnotationRemoved;
#pragma warning restore CS0067

        public Toolbar Toolbar { get; } = new Toolbar();

        /// <summary>The loaded document's bytes, or null when none is loaded.</summary>
        public byte[] Document { get; private set; }

        public Stream InputFileStream
        {
            get => (Stream)GetValue(InputFileStreamProperty);
            set => SetValue(InputFileStreamProperty, value);
        }

        public bool BookmarkNavigationEnabled
        {
            get => (bool)GetValue(BookmarkNavigationEnabledProperty);
            set => SetValue(BookmarkNavigationEnabledProperty, value);
        }

        /// <summary>Reads the whole stream as the document; a null stream unloads it.</summary>
        public void LoadDocument(Stream stream)
        {
            if (stream == null)
            {
                Unload();
                return;
            }

            using (MemoryStream msCopy = new MemoryStream())
            {
                stream.CopyTo(msCopy);
                Document = msCopy.ToArray();
            }
            m_jaAnnotations = new JArray();
            m_abytBody = Document;
            string strDocument = Encoding.GetEncoding(28591).GetString(Document);   // Latin-1: one char per byte
            int intComment = strDocument.LastIndexOf(AnnotationsComment, StringComparison.Ordinal);
            if (intComment >= 0)
            {
                m_abytBody = new byte[intComment];
                Array.Copy(Document, m_abytBody, intComment);
                m_jaAnnotations = JArray.Parse(Encoding.UTF8.GetString(Document, intComment + AnnotationsComment.Length, Document.Length - intComment - AnnotationsComment.Length));
            }

            DocumentLoaded?.Invoke(this, EventArgs.Empty);
        }

        // Completes before it returns, so a caller that blocks on the task does not deadlock.
        public Task LoadDocumentAsync(Stream stream, CancellationTokenSource cancellationTokenSource)
        {
            cancellationTokenSource?.Token.ThrowIfCancellationRequested();
            LoadDocument(stream);
            return Task.CompletedTask;
        }

        public void Unload()
        {
            Document = null;
            m_abytBody = null;
            m_jaAnnotations = new JArray();
        }

        /// <summary>Adds the annotations in the JSON stream (an array of objects, or one object).</summary>
        public void ImportAnnotations(Stream stream, AnnotationDataFormat format)
        {
            string strJson;
            using (StreamReader srReader = new StreamReader(stream, Encoding.UTF8, true, 1024, true))
            {
                strJson = srReader.ReadToEnd();
            }

            if (string.IsNullOrWhiteSpace(strJson))
            {
                return;
            }

            JToken jtImported = JToken.Parse(strJson);
            foreach (JToken jtAnnotation in jtImported is JArray jaImported ? jaImported : new JArray(jtImported))
            {
                m_jaAnnotations.Add(jtAnnotation);
            }
        }

        /// <summary>The annotations as a UTF-8 JSON array, positioned at its start.</summary>
        public Stream ExportAnnotations(AnnotationDataFormat format)
        {
            return new MemoryStream(new UTF8Encoding(false).GetBytes(m_jaAnnotations.ToString(Newtonsoft.Json.Formatting.None)));
        }

        /// <summary>
        /// What a user's annotation tool does: adds one annotation and raises its Added event. A JSON
        /// object is kept as it is and its "type" ("FreeText", "Shape" or "Stamp") picks the event;
        /// any other text becomes a free-text annotation holding that text.
        /// </summary>
        public void AddAnnotation(string annotation)
        {
            JObject joAnnotation;
            try
            {
                joAnnotation = JObject.Parse(annotation);
            }
            catch (Newtonsoft.Json.JsonReaderException)
            {
                joAnnotation = new JObject { ["type"] = "FreeText", ["text"] = annotation };
            }
            m_jaAnnotations.Add(joAnnotation);

            switch ((string)joAnnotation["type"])
            {
                case "Shape":
                    ShapeAnnotationAdded?.Invoke(this, new ShapeAnnotationAddedEventArgs());
                    break;
                case "Stamp":
                    StampAnnotationAdded?.Invoke(this, new StampAnnotationAddedEventArgs());
                    break;
                default:
                    FreeTextAnnotationAdded?.Invoke(this, new FreeTextAnnotationAddedEventArgs());
                    break;
            }
        }

        /// <summary>The document as it stands, with its annotations, or null when none is loaded.</summary>
        public Stream SaveDocument()
        {
            if (Document == null)
                return null;
            MemoryStream msSaved = new MemoryStream();
            msSaved.Write(m_abytBody, 0, m_abytBody.Length);
            if (m_jaAnnotations.Count > 0)
            {
                byte[] abytComment = Encoding.UTF8.GetBytes(AnnotationsComment + m_jaAnnotations.ToString(Newtonsoft.Json.Formatting.None) + "\n");
                msSaved.Write(abytComment, 0, abytComment.Length);
            }
            msSaved.Position = 0;
            return msSaved;
        }

        /// <summary>
        /// What the toolbar's Save button does: raises DocumentSaveInitiated with the document as it
        /// stands. Returns false, raising nothing, when no document is loaded or the button is hidden.
        /// </summary>
        public bool TapSaveButton()
        {
            if (Document == null || !Toolbar.GetToolbarItemVisibility("save"))
            {
                return false;
            }

            using (Stream sSaved = SaveDocument())
            {
                DocumentSaveInitiated?.Invoke(this, new DocumentSaveInitiatedEventArgs(sSaved));
            }
            return true;
        }
    }
}
