using System;
using System.Threading.Tasks;
using Size = System.Drawing.Size;

using lansavik.WorkshopAssistant.Interfaces;
using Xamarin.Forms;

namespace lansavik.WorkshopAssistant.Helpers
{
    internal static class ImageHelper
    {
        #region Private Properties

        /// <summary>
        /// Resolved once from the platform dependency service and cached; throws if no platform
        /// implementation is registered.
        /// </summary>
        private static IImageHandling Handler
        {
            get
            {
                if (m_ihHandler == null)
                {
                    m_ihHandler = DependencyService.Get<IImageHandling>(DependencyFetchTarget.GlobalInstance);
                    if (m_ihHandler == null)
                        throw new Exception("Image handler failed to initialize platform image routines.");
                }
                return m_ihHandler;
            }
        }
        #endregion

        /// <summary>
        /// Gets the dimensions of a graphic.
        /// </summary>
        /// <param name="abytImageBytes">Graphic in time of one of: PDF, JPG or PNG</param>
        /// <returns></returns>
        public static async Task<(int width, int height)> GetImageSize(byte[] abytImageBytes)
        {
            return await Handler.GetImageSize(abytImageBytes);
        }

        /// <summary>
        /// Convert another graphic format to JPG as needed
        /// </summary>
        /// <param name="abytSource">Source graphic in either PNG or JPEG format</param>
        /// <returns>Graphic converted to JPEG as needed</returns>
        public static async Task<byte[]> ConvertToJpeg(byte[] abytSource)
        {
            return await Handler.ConvertToJpeg(abytSource);
        }

        /// <summary>
        /// Create a thumbnail from an image either supplied by the caller, captured from a camera or picked from a gallery
        /// </summary>
        /// <param name="strMimeType">Image MIME type of source image. PDF is supported only as a source.</param>
        /// <param name="abytImageBytes">Source image</param>
        /// <returns></returns>
        public static async Task<(int SourceWidth, int SourceHeight, string MimeType, int ThumbWidth, int ThumbHeight, byte[] ImageBytes)> CreateThumbnail(string strMimeType, byte[] abytImageBytes)
        {
            string strThumbMime;
            byte[] abytThumbImage;

            (int intSourceWidth, int intSourceHeight) = await Handler.GetImageSize(abytImageBytes);

            // Determine reduced size for thumbnail (preserving the aspect ratio of the source)
            Size sThumbSize = GetImageResizePreserveAspect(Settings.General_ThumbnailImageSize, Settings.General_ThumbnailImageSize, intSourceWidth, intSourceHeight); // Resize aspect preserving thumbnail size from preferences

            // Request a thumbnail of the correct size
            (strThumbMime, abytThumbImage) = await Handler.ResizeImage(abytImageBytes, sThumbSize.Width, sThumbSize.Height);

            // A null MIME type from the handler means the resized image keeps the source's type.
            if (strThumbMime == null) strThumbMime = strMimeType;

            return (intSourceWidth, intSourceHeight, strThumbMime, sThumbSize.Width, sThumbSize.Height, abytThumbImage);
        }

        /// <summary>
        /// Helper function to compute the maximum size to resize a given image to one which has a given maximum width and height,
        /// preserving the aspect ratio.
        /// </summary>
        /// <param name="intMaxWidth">Maximum width to scale image to</param>
        /// <param name="intMaxHeight">Maximum height to scale image to</param>
        /// <param name="intImageWidth">Actual width of the image to scale</param>
        /// <param name="intImageHeight">Actual height of the image to scale</param>
        /// <returns>Maximum size of image (max width and max height) which preserves the aspect ratio</returns>
        public static Size GetImageResizePreserveAspect(int intMaxWidth, int intMaxHeight, int intImageWidth, int intImageHeight)
        {
            // The smaller of the two ratios keeps both sides within bounds, e.g. max 200x200 with
            // a 800x400 image gives scale 0.25 and 200x100; a zero source size divides by zero.
            float fScale = Math.Min((float)intMaxWidth / intImageWidth, (float)intMaxHeight / intImageHeight);

            // Flooring keeps the result at or under the maximum, so an odd size can lose one
            // pixel.
            int intNewWidth = (int)Math.Floor(intImageWidth * fScale);
            int intNewHeight = (int)Math.Floor(intImageHeight * fScale);

            return new Size(intNewWidth, intNewHeight);
        }

        #region Member Variables
        private static IImageHandling m_ihHandler;
        #endregion
    }
}
