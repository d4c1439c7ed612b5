// Stand-in for the Windows Phone 8 launchers and choosers (Microsoft.Phone.Tasks) and System.Windows.MessageBox: the host shows them as output lines.
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using WindowsPhone.Host;

namespace Microsoft.Phone.Tasks
{
    public enum TaskResult
    {
        None,
        OK,
        Cancel
    }

    public class TaskEventArgs : EventArgs
    {
        public TaskResult TaskResult { get; internal set; }

        public Exception Error { get; internal set; }
    }

    public class PhotoResult : TaskEventArgs
    {
        public Stream ChosenPhoto { get; internal set; }
    }

    /// <summary>
    /// Answers with the next photo file the host queued, else Cancel; the app leaves and comes back around it, as on the phone.
    /// </summary>
    public class PhotoChooserTask
    {
        internal static readonly Queue<string> Queued = new Queue<string>();
        internal static bool Pending;

        public event EventHandler<PhotoResult> Completed;

        public bool ShowCamera { get; set; }

        public void Show()
        {
            var frame = PhoneApplicationFrame.Current;
            if (Pending)
            {
                var busy = new PhotoResult { TaskResult = TaskResult.Cancel, Error = new InvalidOperationException("Not allowed to show multiple choosers.") };
                frame.Dispatcher.BeginInvoke(() => this.Complete(busy));
                return;
            }

            Pending = true;
            frame.Dispatcher.BeginInvoke(() =>
            {
                frame.Service.Leave(NavigationMode.New);
                string path = Queued.Count > 0 ? Queued.Dequeue() : null;
                var result = new PhotoResult { TaskResult = path == null ? TaskResult.Cancel : TaskResult.OK, ChosenPhoto = path == null ? null : new MemoryStream(File.ReadAllBytes(path)) };
                PhoneOutput.Write("PhotoChooserTask: " + (path == null ? "cancelled" : "chose " + Path.GetFileName(path)));
                frame.Dispatcher.BeginInvoke(() =>
                {
                    Pending = false;
                    this.Complete(result);
                    frame.Service.Return();
                });
            });
        }

        private void Complete(PhotoResult result)
        {
            if (this.Completed != null)
            {
                this.Completed(this, result);
            }
        }
    }

    public class MarketplaceReviewTask
    {
        public void Show()
        {
            PhoneOutput.Write("MarketplaceReviewTask: the app's review page in the Store");
        }
    }

    public class EmailComposeTask
    {
        public string To { get; set; }

        public string Subject { get; set; }

        public void Show()
        {
            PhoneOutput.Write("EmailComposeTask: to " + this.To + ", subject \"" + this.Subject + "\"");
        }
    }
}

namespace System.Windows
{
    using WindowsPhone.Host;

    public enum MessageBoxButton
    {
        OK = 0
    }

    public enum MessageBoxResult
    {
        None = 0,
        OK = 1
    }

    /// <summary>
    /// Shows the message as an output line; the user answers OK.
    /// </summary>
    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText)
        {
            PhoneOutput.Write("MessageBox: " + messageBoxText);
            return MessageBoxResult.OK;
        }

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            PhoneOutput.Write("MessageBox: " + caption + ": " + messageBoxText);
            return MessageBoxResult.OK;
        }
    }
}
