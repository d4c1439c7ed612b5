// Stand-in for the Windows Phone application settings (System.IO.IsolatedStorage.IsolatedStorageSettings), kept in a file of the real isolated store.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace System.IO.IsolatedStorage
{
    /// <summary>
    /// Key/value settings that Save writes to "__ApplicationSettings" in the application's store and the next run reads back.
    /// </summary>
    public sealed class IsolatedStorageSettings
    {
        private const string FileName = "__ApplicationSettings";
        private static IsolatedStorageSettings application;
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        private IsolatedStorageSettings()
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!store.FileExists(FileName))
                {
                    return;
                }

                using (var stream = store.OpenFile(FileName, FileMode.Open, FileAccess.Read))
                {
                    foreach (XElement item in XElement.Load(stream).Elements())
                    {
                        this.values[(string)item.Attribute("key")] = Decode((string)item.Attribute("type"), item.Value);
                    }
                }
            }
        }

        public static IsolatedStorageSettings ApplicationSettings
        {
            get { return application ?? (application = new IsolatedStorageSettings()); }
        }

        public object this[string key]
        {
            get { return this.values[key]; }
            set { this.values[key] = value; }
        }

        public bool Contains(string key)
        {
            return this.values.ContainsKey(key);
        }

        public bool TryGetValue<T>(string key, out T value)
        {
            object o;
            if (this.values.TryGetValue(key, out o) && o is T)
            {
                value = (T)o;
                return true;
            }

            value = default(T);
            return false;
        }

        public void Add(string key, object value)
        {
            this.values.Add(key, value);
        }

        public bool Remove(string key)
        {
            return this.values.Remove(key);
        }

        public void Save()
        {
            var root = new XElement("settings");
            foreach (var pair in this.values)
            {
                string type;
                string text = Encode(pair.Value, out type);
                root.Add(new XElement("item", new XAttribute("key", pair.Key), new XAttribute("type", type), text));
            }

            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            using (var stream = store.OpenFile(FileName, FileMode.Create, FileAccess.Write))
            {
                root.Save(stream);
            }
        }

        /// <summary>
        /// Forgets the loaded settings so the next use reads the file again (the host does this for a new start of the app).
        /// </summary>
        internal static void Reload()
        {
            application = null;
        }

        /// <summary>
        /// Each value is stored as text tagged with its assembly-qualified type name: a CultureInfo
        /// as its name, and other non-convertible values through XmlSerializer. The phone's class
        /// uses DataContractSerializer instead, so a type it accepts may fail here, and one without
        /// a public parameterless constructor throws from Save.
        /// </summary>
        private static string Encode(object value, out string type)
        {
            type = value == null ? string.Empty : value.GetType().AssemblyQualifiedName;
            if (value == null)
            {
                return string.Empty;
            }

            if (value is CultureInfo)
            {
                type = "culture";
                return ((CultureInfo)value).Name;
            }

            if (value is DateTime)
            {
                return ((DateTime)value).ToString("o", CultureInfo.InvariantCulture);
            }

            if (value is IConvertible && !(value is Enum))
            {
                return Convert.ToString(value, CultureInfo.InvariantCulture);
            }

            var writer = new StringWriter();
            new XmlSerializer(value.GetType()).Serialize(writer, value);
            return writer.ToString();
        }

        private static object Decode(string type, string text)
        {
            if (string.IsNullOrEmpty(type))
            {
                return null;
            }

            if (type == "culture")
            {
                return new CultureInfo(text);
            }

            Type t = Type.GetType(type, true);
            if (t == typeof(DateTime))
            {
                return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            }

            if (typeof(IConvertible).IsAssignableFrom(t) && !t.IsEnum)
            {
                return Convert.ChangeType(text, t, CultureInfo.InvariantCulture);
            }

            return new XmlSerializer(t).Deserialize(new StringReader(text));
        }
    }
}
