// Stand-in for the Syncfusion.Xamarin.SfPdfViewer package, which NuGet does not serve here: the
// arguments of the viewer's events that the app handles.
using System;
using System.IO;

namespace Syncfusion.SfPdfViewer.XForms
{
    public class DocumentSaveInitiatedEventArgs : EventArgs
    {
        public DocumentSaveInitiatedEventArgs(Stream saveStream)
        {
            SaveStream = saveStream;
        }

        public Stream SaveStream { get; }
    }

    public class FreeTextAnnotationAddedEventArgs : EventArgs { }
    public class FreeTextAnnotationEditedEventArgs : EventArgs { }
    public class FreeTextAnnotationMovedOrResizedEventArgs : EventArgs { }
    public class FreeTextAnnotationRemovedEventArgs : EventArgs { }
    public class ShapeAnnotationAddedEventArgs : EventArgs { }
    public class ShapeAnnotationEditedEventArgs : EventArgs { }
    public class ShapeAnnotationRemovedEventArgs : EventArgs { }
    public class StampAnnotationAddedEventArgs : EventArgs { }
    public class StampAnnotationMovedOrResizedEventArgs : EventArgs { }
    public class StampAnnotationRemovedEventArgs : EventArgs { }
}
