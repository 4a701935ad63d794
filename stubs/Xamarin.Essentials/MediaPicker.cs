// Stand-in for the device side of Xamarin.Essentials (the served package is, off a phone, a
// reference assembly whose every call throws): the camera. The camera is a device, so the phone
// names the next picture in NextPhotoPath; with none given the capture counts as cancelled.
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class MediaPicker
    {
        public static string NextPhotoPath { get; set; }

        public static Task<FileResult> CapturePhotoAsync(MediaPickerOptions options = null)
        {
            string strPath = NextPhotoPath;
            NextPhotoPath = null;

            if (strPath == null)
            {
                return Task.FromResult<FileResult>(null);
            }

            string strContentType;
            switch (Path.GetExtension(strPath).ToLowerInvariant())
            {
                case ".jpg":
                case ".jpeg":
                    strContentType = "image/jpeg";
                    break;
                case ".png":
                    strContentType = "image/png";
                    break;
                default:
                    strContentType = "application/octet-stream";
                    break;
            }

            return Task.FromResult(new FileResult(Path.GetFullPath(strPath), strContentType));
        }
    }

    public class MediaPickerOptions
    {
    }
}
