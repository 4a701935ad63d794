// Stand-in for the Existco.Licensing client, whose licence server can't be had here. It always
// refuses: no key activates, a check finds no licence, no feature is licensed, and the state is
// never Valid, Licensed or Trial. It keeps the key and device name through the app's ILicenseStore.
using System;
using System.Text;
using System.Threading.Tasks;

namespace Existco.Licensing
{
    public interface ILicenseStore
    {
        byte[] LoadLicense();
        void SaveLicense(byte[] license);
    }

    public enum LicenseStatus
    {
        Unlicensed,
        Valid,
        Licensed,
        Trial,
        Expired
    }

    public enum ResultStatus
    {
        CodeOK,
        CodeOKDelete,
        InvalidSeriesError,
        NoSeatsError,
        LicenseExpired,
        UnknownError
    }

    public class Licensing
    {
        private ILicenseStore m_lsStore;

        public event EventHandler LicenseUpdated;

        // No licence is ever held, so there is no state but Unlicensed, no expiry date and no unlimited term.
        public LicenseStatus LicenseState => LicenseStatus.Unlicensed;

        public DateTime ExpiryUTC => DateTime.MinValue;

        public bool ExpiryUnlimited => false;

        public string LicenseKey { get; private set; }

        public string DeviceName { get; set; }

        public void Initialize(ILicenseStore store, Guid productId, string deviceName, string deviceDescription, string publicKey)
        {
            m_lsStore = store;
            DeviceName = deviceName;

            // The store holds the key and the device name, one a line.
            byte[] abytStored = store.LoadLicense();
            if (abytStored != null)
            {
                string[] astrLines = Encoding.UTF8.GetString(abytStored).Split('\n');
                LicenseKey = astrLines[0].Length > 0 ? astrLines[0] : null;
            }

            OnLicenseUpdated();
        }

        public void Save()
        {
            m_lsStore.SaveLicense(Encoding.UTF8.GetBytes((LicenseKey ?? string.Empty) + "\n" + (DeviceName ?? string.Empty)));
        }

        public Task<ResultStatus> ActivateLicenseAsync(string key)
        {
            // No licence server answers, so no key is accepted.
            OnLicenseUpdated();
            return Task.FromResult(ResultStatus.InvalidSeriesError);
        }

        public Task<ResultStatus> CheckLicenseAsync()
        {
            // This device holds no seat.
            OnLicenseUpdated();
            return Task.FromResult(ResultStatus.CodeOKDelete);
        }

        public Task<ResultStatus> DeleteLicenseAsync()
        {
            LicenseKey = null;
            Save();
            OnLicenseUpdated();
            return Task.FromResult(ResultStatus.CodeOKDelete);
        }

        public bool HasFeature(string feature)
        {
            return false;
        }

        private void OnLicenseUpdated()
        {
            LicenseUpdated?.Invoke(this, EventArgs.Empty);
        }
    }
}
