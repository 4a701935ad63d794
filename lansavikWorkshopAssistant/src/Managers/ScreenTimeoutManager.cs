/* * * * * * * * * * * * * *
 * ScreenTimeoutManager  *
 * * * * * * * * * * * * *
 *    55  K
 * * * * * * * * * * * * */

using lansavik.WorkshopAssistant.Interfaces;
using System;
using System.Threading;
using Xamarin.Forms;

namespace lansavik.WorkshopAssistant.Managers {
    /// <summary>
    /// Static timeout watcher. Init must run before any property is used, because the lock object
    /// is only created there; touching Expiry or Enabled earlier would lock on null and throw.
    /// </summary>
    public static class ScreenTimeoutManager {
        private const int ACTIVITY_CHECK_INTERVAL = 1000;

        private static bool m_blnInitialized;
        private static object m_objSyncRoot;

        private static IUserActivity m_uaActivityDetector;
        private static Timer ms_tTimer;  // Self renewing Timer of fixed interval
        private static TimeSpan ms_tsExpiry;
        private static bool ms_blnEnabled;
        private static DateTime ms_dtLastActivityUtc;

        /** TimeSpan after which the screen times out */
        public static TimeSpan Expiry {

            get {
                lock(m_objSyncRoot) {
                    return ms_tsExpiry;
                }
            }

            set {
                lock(m_objSyncRoot) {
                    ms_tsExpiry = value;
                }
            }
        }

        /** If the screen should timeout **/
        public static bool Enabled {

            get {
                lock(m_objSyncRoot) {
                    return ms_blnEnabled;
                }
            }

            set {
                lock(m_objSyncRoot) {

                    // Only a real change resets the activity time, so re-enabling starts a fresh
                    // full period instead of timing out at once on stale activity.
                    if(!object.Equals(ms_blnEnabled, value)) {

                        ms_dtLastActivityUtc = DateTime.UtcNow;
                        ms_blnEnabled = value;
                    }
                }
            }
        }

        #region Public Methods
        public static
        void Init() {
            if(!m_blnInitialized) {
                m_blnInitialized = true;
                m_objSyncRoot = new object();

                ms_blnEnabled = true;
                // Settings.ScreenTimeout is read as seconds, e.g. 300 gives a five minute expiry.
                ms_tsExpiry = TimeSpan.FromSeconds(Settings.ScreenTimeout);

                m_uaActivityDetector = DependencyService.Get<IUserActivity>();

                //
                // only activate the timeout manager if a platform specific
                // user activity detector exists. This is needed because the 
                // core library should be as platform independent as possible.
                if(m_uaActivityDetector != null) {
                    ms_dtLastActivityUtc = DateTime.UtcNow;

                    // Polls once a second, so a timeout fires up to about one second after the
                    // expiry passes. Without a detector no timer exists and the screen never times
                    // out.
                    ms_tTimer = new Timer(
                        ms_tTimer_Elapsed, //Callback method to call back after x milliseconds
                        null, //Custom object to pass to callback method
                        ACTIVITY_CHECK_INTERVAL, //Timeout interval before method is called back
                        ACTIVITY_CHECK_INTERVAL //Callback method will re-call itself after this timeout
                    ); //Init timer

                    m_uaActivityDetector.OnUserActivity += m_uaActivityDetector_OnUserActivity;
                }
            }
        }
        #endregion

        #region Private Methods

        /**
         * Called by the IUserActivity implementor whenever a user interaction was noticed,
         * this will reset the user timeout timer to indicate that the user is still active
         */
        private static void m_uaActivityDetector_OnUserActivity(object sender, EventArgs e) {
            lock(m_objSyncRoot) {
                ms_dtLastActivityUtc = DateTime.UtcNow;
            }
        }

        /**
         * Called periodically, this determines if the screen timeout has been triggered yet
         */
        private static void ms_tTimer_Elapsed(object state) {
            bool blnTimeout = false;

            lock(m_objSyncRoot) {

                // The last activity time is reset before dispatching, so the next timeout needs
                // another full expiry and does not repeat every tick. Enabled is not checked here.
                if((ms_dtLastActivityUtc + ms_tsExpiry) < DateTime.UtcNow) {

                    ms_dtLastActivityUtc = DateTime.UtcNow;

                    blnTimeout = true;
                }
            }

            // Dispatch happens outside the lock so handlers cannot block activity updates or the
            // next tick.
            if(blnTimeout)
                ViewModels.BaseViewModel.DispatchScreenTimeout();
        }
        #endregion
    }
}
