using System.Threading.Tasks;

namespace lansavik.WorkshopAssistant.Interfaces
{
    /// <summary>
    /// An interface for handling images.
    /// </summary>
    public interface IImageHandling
    {
        /// <summary>
        /// Given a byte array of an image, return the width and height values.
        /// </summary>
        /// <param name="abytImage">The byte array of the image.</param>
        /// <returns>The width and height of the image.</returns>
        public Task<(int Width, int Height)> GetImageSize(byte[] abytImage);

        /// <summary>
        /// Resize an image so it fits into the given dimensions, preserving aspect ratio.
        /// </summary>
        /// <param name="abytImage">The byte array of the image to be scaled.</param>
        /// <param name="intWidth">The width to make the image, in pixels.</param>
        /// <param name="intHeight">The height to make the image, in pixels.</param>
        /// <returns>A tuple of the image type (as a MIME type) and the byte array of the resized image.</returns>
        public Task<(string ImageType, byte[] Image)> ResizeImage(byte[] abytImage, int intWidth, int intHeight);

        /// <summary>
        /// Given an image as a byte array, convert it to a jpeg file format byte array.
        /// </summary>
        /// <param name="abytSource">The byte array to convert.</param>
        /// <returns>The converted byte array.</returns>
        public Task<byte[]> ConvertToJpeg(byte[] abytSource);
    }
}
