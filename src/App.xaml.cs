using System;
using System.Diagnostics;
using System.IO.IsolatedStorage;
using System.Resources;
using System.Windows;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Marketplace;
using Microsoft.Phone.Shell;

namespace FakePhoto
{
    public partial class App : Application
    {
        public PhoneApplicationFrame RootFrame { get; private set; }
        public static SavedData RootSavedData
        {
            get;
            set;
        }

        public static bool IsTrial { get; private set; }

        /// <summary>
        /// Queried again on every launch and activation, so the flag follows a license bought while
        /// the app was suspended.
        /// </summary>
        private void DetermineIsTrail()
        {
            LicenseInformation li = new LicenseInformation();
            IsTrial = li.IsTrial();
        }

        public App()
        {
            // Global handler for uncaught exceptions.
            UnhandledException += Application_UnhandledException;
            
            // Standard Silverlight initialization
            InitializeComponent();

            // Phone-specific initialization
            InitializePhoneApplication();

            // Default state used when nothing is stored; on launch or activation
            // RestorePersistentData replaces it only if a "saved" entry exists.
            RootSavedData = new SavedData();

            // Show graphics profiling information while debugging.
            if (Debugger.IsAttached)
            {
                // Display the current frame rate counters.
                Current.Host.Settings.EnableFrameRateCounter = true;

                // Disable the application idle detection by setting the UserIdleDetectionMode property of the
                // application's PhoneApplicationService object to Disabled.
                // Caution:- Use this under debug mode only. Application that disables user idle detection will continue to run
                // and consume battery power when the user is not using the phone.
                PhoneApplicationService.Current.UserIdleDetectionMode = IdleDetectionMode.Disabled;
            }
        }
        /// <summary>
        /// Called on deactivation and closing; writes the current state under the single key
        /// "saved".
        /// </summary>
        private void StorePersistentData()
        {
            IsolatedStorageSettings ss = IsolatedStorageSettings.ApplicationSettings;

            try
            {
                // When null, nothing is replaced, but Save still writes the other settings.
                if (RootSavedData != null)
                {
                    // Add throws ArgumentException on an existing key, so the old entry is removed
                    // first.
                    ss.Remove("saved");
                    ss.Add("saved", RootSavedData);
                }

                ss.Save();
            }
            catch(ArgumentException)
            {
                return;
            }
        }

        /// <summary>
        /// Keeps the current RootSavedData when the key is missing or holds another type.
        /// </summary>
        private void RestorePersistentData()
        {
            IsolatedStorageSettings ss = IsolatedStorageSettings.ApplicationSettings;

            try
            {
                // This instance is overwritten by the out argument; TryGetValue sets data to null
                // when the key is missing.
                SavedData data = new SavedData();

                if (ss.TryGetValue("saved", out data))
                {
                    RootSavedData = data;
                }
            }
            catch (InvalidCastException)
            {
                return;
            }
        }
        // Code to execute when the application is launching (eg, from Start)
        // This code will not execute when the application is reactivated
        private void Application_Launching(object sender, LaunchingEventArgs e)
        {
            // Trial state is set before the saved state is restored, so both are in place before
            // the first page runs.
            DetermineIsTrail();
            RestorePersistentData();
        }

        // Code to execute when the application is activated (brought to foreground)
        // This code will not execute when the application is first launched
        private void Application_Activated(object sender, ActivatedEventArgs e)
        {
            DetermineIsTrail();

            RestorePersistentData();
        }

        // Code to execute when the application is deactivated (sent to background)
        // This code will not execute when the application is closing
        private void Application_Deactivated(object sender, DeactivatedEventArgs e)
        {
            // Ensure that required application state is persisted here.

            StorePersistentData();
        }

        // Code to execute when the application is closing (eg, user hit Back)
        // This code will not execute when the application is deactivated
        private void Application_Closing(object sender, ClosingEventArgs e)
        {
            // Ensure that required application state is persisted here.
            StorePersistentData();
        }

        // Code to execute if a navigation fails
        private void RootFrame_NavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            if (Debugger.IsAttached)
            {
                // A navigation has failed; break into the debugger
                Debugger.Break();
            }
        }

        // Code to execute on Unhandled Exceptions
        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            if (Debugger.IsAttached)
            {
                // An unhandled exception has occurred; break into the debugger
                Debugger.Break();
            }
        }


        #region Phone application initialization

        // Avoid double-initialization
        private bool phoneApplicationInitialized = false;

        // Do not add any additional code to this method
        private void InitializePhoneApplication()
        {
            // The constructor calls this once; the flag also stops a second frame and duplicate
            // handlers.
            if (phoneApplicationInitialized)
                return;
            
            // Create the frame but don't set it as RootVisual yet; this allows the splash
            // screen to remain active until the application is ready to render.
            RootFrame = new PhoneApplicationFrame();
            // RootVisual is set only after the first navigation, so the splash screen stays up
            // until a page is ready.
            RootFrame.Navigated += CompleteInitializePhoneApplication;

            // Handle navigation failures
            RootFrame.NavigationFailed += RootFrame_NavigationFailed;

            // Ensure we don't initialize again
            phoneApplicationInitialized = true;
        }

        // Do not add any additional code to this method
        private void CompleteInitializePhoneApplication(object sender, NavigationEventArgs e)
        {
            // Set the root visual to allow the application to render
            if (RootVisual != RootFrame)
                RootVisual = RootFrame;

            // Remove this handler since it is no longer needed
            RootFrame.Navigated -= CompleteInitializePhoneApplication;
        }

        #endregion
    }
}
