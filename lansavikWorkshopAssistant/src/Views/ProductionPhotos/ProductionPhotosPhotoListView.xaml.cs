/*
 * Code-behind for a XAML page derived from BaseView, whose only logic is a parameterless
 * constructor that loads the layout declared in markup. The XamlCompilation attribute makes
 * Xamarin.Forms compile that XAML at build time, so markup errors show up in the build.
 */
using lansavik.WorkshopAssistant.Controls;
using lansavik.WorkshopAssistant.Converters;
using lansavik.WorkshopAssistant.ViewModels.ProductionPhotos;


using Xamarin.Forms;
using Xamarin.Forms.Xaml;

// ============================================================================
namespace lansavik.WorkshopAssistant.Views.ProductionPhotos {
    // ========================================================================
    // 
    //  MAIN CLASS
    // 
    // ========================================================================
#pragma warning disable CS0108
    [XamlCompilation( XamlCompilationOptions.Compile )]
    public partial class ProductionPhotosPhotoListView : BaseView {

        // ====================================================================
        // 
        //  Constructor and/or Initialisation
        // 
        // ====================================================================
        #region Constructor and/or Initialisation

        // --------------------------------------------------------------------
        /// <summary>
        /// Default Constructor, for Serialisation
        /// </summary>
        public ProductionPhotosPhotoListView( ) {
            // InitializeComponent is generated from the paired XAML and builds its declared
            // elements; named elements stay null until it runs.
            this.InitializeComponent( );
        }

        #endregion Constructor and/or Initialisation
    }
}
