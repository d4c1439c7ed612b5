// Stand-in for Silverlight's Application: the current app, its resources, root visual, lifetime objects and resource streams.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Resources;

namespace System.Windows
{
    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public ApplicationUnhandledExceptionEventArgs(Exception ex, bool handled)
        {
            this.ExceptionObject = ex;
            this.Handled = handled;
        }

        public Exception ExceptionObject { get; set; }

        public bool Handled { get; set; }
    }

    public partial class Application
    {
        private ResourceDictionary resources = new ResourceDictionary();
        private UIElement rootVisual;

        public Application()
        {
            Current = this;
            this.Host = new SilverlightHost();
            this.ApplicationLifetimeObjects = new List<object>();
            Deployment.Current.Dispatcher.Idle += this.LayOut;
        }

        public static Application Current { get; private set; }

        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        public ResourceDictionary Resources
        {
            get { return this.resources; }
            set { this.resources = value; }
        }

        public SilverlightHost Host { get; private set; }

        public IList ApplicationLifetimeObjects { get; private set; }

        /// <summary>
        /// The root of the visual tree; setting it lays it out and raises Loaded on it.
        /// </summary>
        public UIElement RootVisual
        {
            get
            {
                return this.rootVisual;
            }

            set
            {
                if (this.rootVisual != null)
                {
                    this.rootVisual.SetLive(false);
                }

                this.rootVisual = value;
                if (value != null)
                {
                    value.SetLive(true);
                }
            }
        }

        /// <summary>
        /// Fills root from the component XAML at the URI (the markup compile's InitializeComponent calls this).
        /// </summary>
        public static void LoadComponent(object component, Uri resourceLocator)
        {
            XamlLoader.LoadComponent(component, resourceLocator);
        }

        /// <summary>
        /// "/Asm;component/path" is that assembly's embedded resource; any other relative URI is a content file
        /// beside the application's assembly. Null when missing.
        /// </summary>
        public static StreamResourceInfo GetResourceStream(Uri uriResource)
        {
            string path = uriResource.OriginalString.Replace('\\', '/');
            int comp = path.IndexOf(";component/", StringComparison.OrdinalIgnoreCase);
            Stream stream = null;
            if (comp > 0)
            {
                string asmName = path.Substring(0, comp).TrimStart('/');
                Assembly asm = FindAssembly(asmName);
                stream = asm == null ? null : asm.GetManifestResourceStream("/" + asmName + path.Substring(comp));
            }
            else
            {
                Assembly appAsm = Current != null ? Current.GetType().Assembly : Assembly.GetEntryAssembly();
                string dir = Path.GetDirectoryName(appAsm.Location);
                string file = Path.Combine(dir, Uri.UnescapeDataString(path.TrimStart('/')));
                if (File.Exists(file))
                {
                    stream = File.OpenRead(file);
                }
            }

            return stream == null ? null : new StreamResourceInfo(stream, null);
        }

        /// <summary>
        /// Raises UnhandledException (the host calls this when app code throws); returns whether a handler handled it.
        /// </summary>
        internal bool RaiseUnhandledException(Exception ex)
        {
            var args = new ApplicationUnhandledExceptionEventArgs(ex, false);
            if (this.UnhandledException != null)
            {
                this.UnhandledException(this, args);
            }

            return args.Handled;
        }

        /// <summary>
        /// The phone lays the screen out whenever the UI thread has nothing else to do.
        /// </summary>
        private void LayOut()
        {
            if (Current == this && this.rootVisual != null)
            {
                this.rootVisual.UpdateLayout();
            }
        }

        internal static Assembly FindAssembly(string name)
        {
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (string.Equals(asm.GetName().Name, name, StringComparison.OrdinalIgnoreCase))
                {
                    return asm;
                }
            }

            try
            {
                return Assembly.Load(new AssemblyName(name));
            }
            catch (IOException)
            {
                return null;
            }
        }
    }
}

namespace System.Windows.Interop
{
    public class SilverlightHost
    {
        public SilverlightHost()
        {
            this.Settings = new Settings();
        }

        public Settings Settings { get; private set; }
    }

    public class Settings
    {
        public bool EnableFrameRateCounter { get; set; }
    }
}

namespace System.Windows.Resources
{
    using System.IO;

    public class StreamResourceInfo
    {
        public StreamResourceInfo(Stream stream, string contentType)
        {
            this.Stream = stream;
            this.ContentType = contentType;
        }

        public Stream Stream { get; private set; }

        public string ContentType { get; private set; }
    }
}
