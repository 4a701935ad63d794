/*
 * Exposes the platform's photo picker through a static call. The implementation is resolved from
 * DependencyService on first use and then cached.
 */
using System;
using System.Threading.Tasks;
using lansavik.WorkshopAssistant.Interfaces;
using Xamarin.Forms;

namespace lansavik.WorkshopAssistant.Helpers
{
    public static class PhotoPicker
    {
        private static IPhotoPicker m_ihHandler;

        private static IPhotoPicker Picker
        {
            get
            {
                if (m_ihHandler == null)
                {
                    m_ihHandler = DependencyService.Get<IPhotoPicker>();

                    if (m_ihHandler == null)
                    {
                        // Until a platform implementation is registered, nothing is cached, so
                        // every call reaches this throw.
                        throw new Exception("Photo picker failed to initialize platform photo pick routines.");
                    }
                }

                return m_ihHandler;
            }
        }

        public static Task<(string strFilename, byte[] abImage)> PickPhoto()
        {
            return Picker.PickPhoto();
        }
    }
}
