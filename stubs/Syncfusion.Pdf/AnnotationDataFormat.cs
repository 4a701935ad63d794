// Stand-in for the Syncfusion.Xamarin.Pdf package (Syncfusion.Pdf.Parsing), which NuGet does not
// serve here: the annotation data format the app imports and exports with.
namespace Syncfusion.Pdf.Parsing
{
    public enum AnnotationDataFormat
    {
        Json
    }
}
