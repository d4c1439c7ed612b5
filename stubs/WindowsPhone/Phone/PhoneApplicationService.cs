// Stand-in for the Windows Phone 8 application lifetime service (Microsoft.Phone.Shell): launch, close, deactivate, activate.
using System;

namespace Microsoft.Phone.Shell
{
    public enum IdleDetectionMode
    {
        Enabled,
        Disabled
    }

    public sealed class LaunchingEventArgs : EventArgs
    {
    }

    public sealed class ClosingEventArgs : EventArgs
    {
    }

    public sealed class DeactivatedEventArgs : EventArgs
    {
    }

    public sealed class ActivatedEventArgs : EventArgs
    {
    }

    /// <summary>
    /// The app's lifetime object (App.xaml's ApplicationLifetimeObjects); the host raises its events.
    /// </summary>
    public class PhoneApplicationService
    {
        public PhoneApplicationService()
        {
            Current = this;
        }

        public event EventHandler<LaunchingEventArgs> Launching;

        public event EventHandler<ClosingEventArgs> Closing;

        public event EventHandler<ActivatedEventArgs> Activated;

        public event EventHandler<DeactivatedEventArgs> Deactivated;

        public static PhoneApplicationService Current { get; internal set; }

        public IdleDetectionMode UserIdleDetectionMode { get; set; }

        internal void RaiseLaunching()
        {
            if (this.Launching != null)
            {
                this.Launching(this, new LaunchingEventArgs());
            }
        }

        internal void RaiseClosing()
        {
            if (this.Closing != null)
            {
                this.Closing(this, new ClosingEventArgs());
            }
        }

        internal void RaiseActivated()
        {
            if (this.Activated != null)
            {
                this.Activated(this, new ActivatedEventArgs());
            }
        }

        internal void RaiseDeactivated()
        {
            if (this.Deactivated != null)
            {
                this.Deactivated(this, new DeactivatedEventArgs());
            }
        }
    }
}
