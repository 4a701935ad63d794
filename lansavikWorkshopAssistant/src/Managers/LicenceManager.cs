/*
 * Sets up licensing once and turns the licence state into six feature flags that callers read.
 * Init creates the Licensing object, hooks its LicenseUpdated event, initialises it with a
 * file-backed store and device details, then starts a check without awaiting it. Every flag stays
 * false until the event handler runs; the handler sets all six together and then calls
 * BaseViewModel.DispatchLicenceStateUpdated. LocalLicenseStore reads and writes the licence bytes
 * in a file in the local application data folder.
 */
using System;
using System.IO;
using Xamarin.Essentials;
using Xamarin.Forms;
using Existco.Licensing;

namespace lansavik.WorkshopAssistant.Managers
{
    public static class LicenceManager
    {
        /// <summary>
        /// Null until Init runs; Init uses that null as its run-once test, so later calls change
        /// nothing.
        /// </summary>
        public static Licensing Licensing { get; private set; }
        private static bool m_blnLicenseDrawingViewer;
        private static bool m_blnLicenseJobAssistant;
        private static bool m_blnLicenseTimesheets;
        private static bool m_blnLicenseTransfers;
        private static bool m_blnLicenseProductionPhotos;
        private static bool m_blnLicenseLoading;

        public static bool LicenseDrawingViewer
        {
            get
            {
                return m_blnLicenseDrawingViewer;
            }
        }

        public static bool LicenseJobAssistant
        {
            get
            {
                return m_blnLicenseJobAssistant;
            }
        }

        public static bool LicenseTimesheets
        {
            get
            {
                return m_blnLicenseTimesheets;
            }
        }

        public static bool LicenseTransfers
        {
            get
            {
                return m_blnLicenseTransfers;
            }
        }

        public static bool LicenseProductionPhotos
        {
            get
            {
                return m_blnLicenseProductionPhotos;
            }
        }

        public static bool LicenseLoading
        {
            get
            {
                return m_blnLicenseLoading;
            }
        }

        public static void Init()
        {
            if (Licensing == null)
            {
                // Records the current launch in the Xamarin.Essentials version history.
                VersionTracking.Track();
                
                Licensing = new Licensing();
                // The handler is attached before Initialize and the first check, so an update
                // raised during either is not missed.
                Licensing.LicenseUpdated += ms_lLicencing_LicenseUpdated;
                // The device text passed here is the runtime platform followed by the app's
                // current version in parentheses.
                Licensing.Initialize(
                    new LocalLicenseStore(),
                    Guid.Parse("00000000-0000-0000-0000-000000000000"),
                    Settings.DeviceName,
                    Device.RuntimePlatform + " (" + VersionTracking.CurrentVersion + ")",
                    "LICENSING_PUBLIC_KEY_PLACEHOLDER");
                // Not awaited: Init returns at once and the flags are filled in later by the
                // LicenseUpdated handler.
                CheckLicence();
            }
        }

        /// <summary>
        /// Any exception from the check is swallowed, leaving the flags as they were.
        /// </summary>
        private static async void CheckLicence()
        {
            try
            {
                await Licensing.CheckLicenseAsync();
            }
            catch
            {
            }
        }

        private static void ms_lLicencing_LicenseUpdated(object sender, EventArgs e)
        {
            // Valid turns every feature on, Licensed asks the licence for each feature by its
            // code, and any other state turns every feature off.
            switch (Licensing.LicenseState)
            {
                case LicenseStatus.Valid:
                    m_blnLicenseDrawingViewer = true;
                    m_blnLicenseJobAssistant = true;
                    m_blnLicenseTimesheets = true;
                    m_blnLicenseTransfers = true;
                    m_blnLicenseProductionPhotos = true;
                    m_blnLicenseLoading = true;
                    break;
                case LicenseStatus.Licensed:
                    m_blnLicenseDrawingViewer = Licensing.HasFeature("DocView");
                    m_blnLicenseJobAssistant = Licensing.HasFeature("JobAssist");
                    m_blnLicenseTimesheets = Licensing.HasFeature("Timesheet");
                    m_blnLicenseTransfers = Licensing.HasFeature("Transfer");
                    m_blnLicenseProductionPhotos = Licensing.HasFeature("ProdPhoto");
                    m_blnLicenseLoading = Licensing.HasFeature("Loading");
                    break;
                default:
                    m_blnLicenseDrawingViewer = false;
                    m_blnLicenseJobAssistant = false;
                    m_blnLicenseTimesheets = false;
                    m_blnLicenseTransfers = false;
                    m_blnLicenseProductionPhotos = false;
                    m_blnLicenseLoading = false;
                    break;
            }

            // Raised only after all six flags are written, so anything it triggers reads a
            // consistent set.
            ViewModels.BaseViewModel.DispatchLicenceStateUpdated();
        }

        /// <summary>
        /// Supplies Licensing with persistence: the licence bytes live in Licence.dat in the local
        /// application data folder.
        /// </summary>
        class LocalLicenseStore : ILicenseStore
        {
            private string m_strLicenceFile;

            public LocalLicenseStore()
            {
                m_strLicenceFile = Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                        "Licence.dat");
            }

            public byte[] LoadLicense()
            {
                if(File.Exists(m_strLicenceFile))
                {
                    return File.ReadAllBytes(m_strLicenceFile);
                }

                // Returns null when the file does not exist, rather than throwing.
                return null;
            }

            public void SaveLicense(byte[] abytLicense)
            {
                // Replaces any existing file whole; write errors are not caught here.
                File.WriteAllBytes(m_strLicenceFile, abytLicense);
            }
        }
    }
}
