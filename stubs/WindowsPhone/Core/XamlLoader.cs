// Stand-in for Silverlight's XAML parser: builds element trees from XAML text.
using System;

namespace System.Windows.Markup
{
    public static class XamlReader
    {
        public static object Load(string xaml)
        {
            return XamlLoader.Load(xaml, null);
        }
    }

    internal static class XamlLoader
    {
        public static object Load(string xaml, object root)
        {
            throw new NotImplementedException();
        }

        public static void LoadComponent(object component, Uri uri)
        {
            throw new NotImplementedException();
        }

        public static void LoadInto(ResourceDictionary dictionary, Uri uri)
        {
            throw new NotImplementedException();
        }

        public static void SetMember(object target, string name, object value, object root)
        {
            throw new NotImplementedException();
        }
    }
}
