/*
 * Describes mask templates and converts lists of them to and from XML. TemplateItem holds a
 * template's name, icon file, template file and kind, with equality and hashing that ignore letter
 * case in the three strings. TemplateConf reads or writes a TemplateItem array on a
 * caller-supplied stream with XmlSerializer, and throws ArgumentNullException for a null stream.
 */
using System;

using System.IO;

using System.Xml.Serialization;

namespace FaceMASK.Mask
{
    public struct TemplateItem : IEquatable<TemplateItem>
    {
        public string Name { get; set; }

        public string IconFile { get; set; }

        public string TemplateFile { get; set; }

        public TemplateType Type { get; set; }

        #region Equatable Member

        public override string ToString()
        {
            return Name;
        }

        public override int GetHashCode()
        {
            // The strings hash ignoring case, as Equals compares them.
            return StringComparer.OrdinalIgnoreCase.GetHashCode(Name) ^ StringComparer.OrdinalIgnoreCase.GetHashCode(IconFile) ^ StringComparer.OrdinalIgnoreCase.GetHashCode(TemplateFile) ^ Type.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            // Null and values of any other type are never equal. A boxed TemplateItem is unboxed
            // and compared by the typed overload.
            if (null == obj || !(obj is TemplateItem))
            {
                return false;
            }

            return Equals((TemplateItem)obj);
        }

        public bool Equals(TemplateItem other)
        {
            // A null string on this item throws NullReferenceException, while a null on the other
            // item just makes the result false.
            return Name.Equals(other.Name, StringComparison.OrdinalIgnoreCase) &&
                   IconFile.Equals(other.IconFile, StringComparison.OrdinalIgnoreCase) &&
                   TemplateFile.Equals(other.TemplateFile, StringComparison.OrdinalIgnoreCase) &&
                   Type == other.Type;
        }

        #endregion
    }

    public class TemplateConf
    {
        #region Public methouds
        public static TemplateItem[] Load(Stream xmlStream)
        {
            if (null == xmlStream)
            {
                throw new ArgumentNullException("xmlStream", "Invalid parameter.");
            }

            TemplateItem[] items = null;

            // XmlSerializer reports malformed or mismatched XML as InvalidOperationException.
            // Catching it makes Load return null instead of throwing.
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(TemplateItem[]));
                items = serializer.Deserialize(xmlStream) as TemplateItem[];
            }
            catch (System.InvalidOperationException)
            { }

            return items;
        }

        public static void Save(Stream xmlStream, TemplateItem[] items)
        {
            if (null == xmlStream)
            {
                throw new ArgumentNullException("xmlStream", "Invalid parameter.");
            }

            // A serialization failure is caught and ignored, so the caller gets no sign of it.
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(TemplateItem[]));
                serializer.Serialize(xmlStream, items);
            }
            catch (System.InvalidOperationException)
            { }
        }

        #endregion
    }
}
