// Stand-in for the device side of Xamarin.Essentials (the served package is, off a phone, a
// reference assembly whose every call throws): a picked or captured file, read from its path.
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public abstract class FileBase
    {
        internal FileBase(string fullPath, string contentType)
        {
            FullPath = fullPath;
            ContentType = contentType;
        }

        public string FullPath { get; }

        public string ContentType { get; set; }

        public Task<Stream> OpenReadAsync()
        {
            return Task.FromResult<Stream>(File.OpenRead(FullPath));
        }
    }

    public class FileResult : FileBase
    {
        public FileResult(string fullPath, string contentType)
            : base(fullPath, contentType)
        {
        }
    }
}
