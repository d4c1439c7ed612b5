// Stand-in for the phone's vibration motor (Microsoft.Devices) and the ShakeGestures library: the host prints the one and shakes the other.
using System;
using WindowsPhone.Host;

namespace Microsoft.Devices
{
    public sealed class VibrateController
    {
        private static readonly VibrateController Instance = new VibrateController();

        public static VibrateController Default
        {
            get { return Instance; }
        }

        public void Start(TimeSpan duration)
        {
            PhoneOutput.Write("Vibrate: " + duration.TotalMilliseconds + " ms");
        }
    }
}

namespace ShakeGestures
{
    public enum ShakeType
    {
        X,
        Y,
        Z
    }

    public class ShakeGestureEventArgs : EventArgs
    {
        public ShakeGestureEventArgs(ShakeType shakeType)
        {
            this.ShakeType = shakeType;
        }

        public ShakeType ShakeType { get; private set; }
    }

    /// <summary>
    /// Raises ShakeGesture while Active when the host shakes the phone.
    /// </summary>
    public class ShakeGesturesHelper
    {
        public static ShakeGesturesHelper Instance { get; internal set; } = new ShakeGesturesHelper();

        public event EventHandler<ShakeGestureEventArgs> ShakeGesture;

        public bool Active { get; set; }

        internal void Shake(ShakeType type)
        {
            if (this.Active && this.ShakeGesture != null)
            {
                this.ShakeGesture(this, new ShakeGestureEventArgs(type));
            }
        }
    }
}

namespace System.Net
{
    public static class HttpUtility
    {
        public static string UrlEncode(string url)
        {
            return WebUtility.UrlEncode(url);
        }
    }
}
