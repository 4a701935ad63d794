using System.Threading.Tasks;

namespace lansavik.WorkshopAssistant.Interfaces
{
    /// <summary>
    /// An interface for handling photo picker calls on the device.
    /// </summary>
    public interface IPhotoPicker
    {
        /// <summary>
        /// Triggers the device photo chooser.
        /// </summary>
        /// <returns>A tuple with the image type (as a recongized MIME type) and a byte array of the image.</returns>
        public Task<(string ImageType, byte[] Image)> PickPhoto();
    }
}
