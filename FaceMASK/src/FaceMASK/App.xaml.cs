/*
 * Sets up the phone application with a TransitionFrame as RootFrame, which becomes the visual root
 * only once its first navigation completes. Lifecycle handlers reload Persistence and reapply the
 * stored culture on launch and on activation. They save Persistence on deactivation and on
 * closing, so Persistence must have been loaded before either save runs.
 */
using System.Diagnostics;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using UIFramework.Framework;
using FaceParty.Common;
using FaceParty.Localization;

namespace FaceMASK
{
    public partial class App : Application
    {
        public PhoneApplicationFrame RootFrame { get; private set; }

        public Persistence Persistence { get; private set; } 

        public App()
        {
            UnhandledException += Application_UnhandledException;

            InitializeComponent();
            InitializePhoneApplication();

            // Under a debugger the frame-rate counter is shown and idle detection is turned off,
            // so the screen does not lock while debugging.
            if (Debugger.IsAttached)
            {
                Application.Current.Host.Settings.EnableFrameRateCounter = true;
                PhoneApplicationService.Current.UserIdleDetectionMode = IdleDetectionMode.Disabled;
            }
        }

        private void Application_Launching(object sender, LaunchingEventArgs e)
        {
            // Reading FaceFinder.Current runs its static constructor, which starts building the
            // detector on the thread pool; the value read may still be null and is not used.
            var finder = FaceFinder.Current;
            Persistence = UIFramework.Framework.Persistence.Load();
			DynamicCulture.Init();
        }

        private void Application_Activated(object sender, ActivatedEventArgs e)
        {
            Persistence = UIFramework.Framework.Persistence.Load();
			DynamicCulture.Init();
        }

        private void Application_Deactivated(object sender, DeactivatedEventArgs e)
        {
            Persistence.Save();
        }

        private void Application_Closing(object sender, ClosingEventArgs e)
        {
            Persistence.Save();
        }

        private void RootFrame_NavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            if (Debugger.IsAttached)
            {
                Debugger.Break();
            }
        }

        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            if (Debugger.IsAttached)
            {
                Debugger.Break();
            }
        }

        private bool phoneApplicationInitialized = false;

        private void InitializePhoneApplication()
        {
            // This guard keeps a second call from building another frame.
            if (phoneApplicationInitialized) { return; }

            RootFrame = new TransitionFrame();
            RootFrame.Navigated += CompleteInitializePhoneApplication;
            RootFrame.NavigationFailed +=RootFrame_NavigationFailed;
            phoneApplicationInitialized = true;
        }

        private void CompleteInitializePhoneApplication(object sender, NavigationEventArgs e)
        {
            // The frame becomes the root here rather than in the constructor, so it is shown only
            // after it has content; the handler then detaches so this runs once.
            if (RootVisual != RootFrame)
                RootVisual = RootFrame;
            RootFrame.Navigated -= CompleteInitializePhoneApplication;
        }
    }
}
