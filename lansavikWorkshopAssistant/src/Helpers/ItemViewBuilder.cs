using Xamarin.Forms;

using lansavik.WorkshopAssistant.Database.Models;

namespace lansavik.WorkshopAssistant.Helpers
{
    /// <summary>
    /// Used to cache and provide access to any views derived from delivery items.
    /// </summary>
    /// <seealso cref="lansavik.WorkshopAssistant.Helpers.ViewBuilderBase" />
    public class ItemViewBuilder : ViewBuilderBase
    {
        #region Public Methods
        public static Grid BuildDeliveryItemViewHeader()
        {
            return (BuildListViewHeader<DeliveryItem>(Settings.ProductionDeliveryNote_DeliveryItemFields));
        }

        public static Grid BuildLoadingItemViewHeader()
        {
            return (BuildListViewHeader<LoadingItem>(Settings.Loading_LoadingItemFields));
        }

        public static (Grid, Grid, Grid, Grid) BuildDeliveryItemViewBody()
        {
            return (BuildItemViewBody<DeliveryItem>(Settings.ProductionDeliveryNote_DeliveryItemFields, "D_DeliveryStatusItemUnresolved", "D_DeliveryStatusItemResolved", "D_DeliveryStatusItemResolveFailed"));
        }


        public static (Grid, Grid, Grid, Grid) BuildLoadingItemViewBody()
        {
            return (BuildItemViewBody<LoadingItem>(Settings.Loading_LoadingItemFields, "L_LoadingStatusItemUnresolved", "L_LoadingStatusItemResolved", "L_LoadingStatusItemResolveFailed"));
        }
        #endregion

        #region Private Method
        /// <summary>
        /// Returns the container with three overlapping layouts in row 0 and a separator in row 1;
        /// callers switch visibility between the unresolved, resolved and failed layouts.
        /// </summary>
        private static (Grid, Grid, Grid, Grid) BuildItemViewBody<T>(string[] astrFields, string strStyleUnresolved, string strStyleResolved, string strStyleFailed) where T : class
        {
            /// The body consists of three layouts, under a grid with 2 rows and 1 column, the boxview is the separator


            Grid grdGrid = new Grid()
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Absolute) },
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }, 
                },
                Padding = new Thickness(0),
                Margin = new Thickness(0),
                RowSpacing = 0,
                ColumnSpacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            Grid grdUnresolvedLayout;
            Grid grdResolvedLayout;
            Grid grdFailedLayout;

            // Items with the correct number of columns to match the header, even those that aren't filled in
            // till later
            Field[,] afldFields = Field.Load<T>(astrFields);

            // Items initially unresolved
            grdUnresolvedLayout = BuildGrid(3, afldFields.GetLength(1), false, false, true);
            grdUnresolvedLayout.Children.Add(BuildStaticLabel("---", strStyleUnresolved), 0, 0);
            grdUnresolvedLayout.Children.Add(BuildBoundLabel(nameof(LoadingItem.Barcode),strStyleUnresolved), 1, 0);
            grdUnresolvedLayout.Children.Add(BuildStaticLabel("Pending resolution...", strStyleUnresolved), 2, 0);

            // Fill in the invisible rest of the grid we need to match the widths of all the items to the header
            for (int intY = 1; intY < afldFields.GetLength(1); intY++)
                for (int intX = 0; intX < 3; intX++)
                    grdUnresolvedLayout.Children.Add(BuildStaticLabel(" ", strStyleUnresolved), intX, intY);


            // Items where we have the resolved item data and can display it
            grdResolvedLayout = BuildGrid(afldFields.GetLength(0), afldFields.GetLength(1), false, false, true);

            for (int intY = 0; intY < afldFields.GetLength(1); intY++)
                for (int intX = 0; intX < afldFields.GetLength(0); intX++)
                    if (afldFields[intX, intY] != null)
                        grdResolvedLayout.Children.Add(BuildBoundLabel(afldFields[intX, intY], strStyleResolved), intX, intY);


            // Items where we resolved the barcode but with an error
            grdFailedLayout = BuildGrid(3, afldFields.GetLength(1), false, false, true);
            grdFailedLayout.Children.Add(BuildStaticLabel("---", strStyleFailed), 0, 0);
            grdFailedLayout.Children.Add(BuildBoundLabel(nameof(LoadingItem.Barcode), strStyleFailed), 1, 0);
            grdFailedLayout.Children.Add(BuildBoundLabel(nameof(LoadingItem.ResolveError), strStyleFailed), 2, 0);

            // Fill in the invisible rest of the grid we need to match the widths of all the items to the header
            for (int intY = 1; intY < afldFields.GetLength(1); intY++)
                for (int intX = 0; intX < 3; intX++)
                    grdFailedLayout.Children.Add(BuildStaticLabel(" ", strStyleFailed), intX, intY);


            BoxView bvBoxView = new BoxView()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            // Without the style resource the separator falls back to BoxView defaults.
            if (Application.Current.Resources.TryGetValue("ListSeparatorStyle", out object objListSeparatorStyle))
                bvBoxView.Style = (Style)objListSeparatorStyle;

            // Add to the overall grid
            grdGrid.Children.Add(grdUnresolvedLayout, 0, 0);
            grdGrid.Children.Add(grdResolvedLayout, 0, 0);
            grdGrid.Children.Add(grdFailedLayout, 0, 0);

            grdGrid.Children.Add(bvBoxView, 0, 1);

            return (grdGrid, grdUnresolvedLayout, grdResolvedLayout, grdFailedLayout);
        }
        #endregion
    }
}
