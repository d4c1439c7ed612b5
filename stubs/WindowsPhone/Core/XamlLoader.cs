// Stand-in for Silverlight's XAML parser: builds element trees from XAML text (XamlReader, LoadComponent, ResourceDictionary.Source).
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Xml.Linq;

namespace System.Windows.Markup
{
    public static class XamlReader
    {
        /// <summary>
        /// Builds the object tree the XAML text describes; names in it are found with the root's FindName.
        /// </summary>
        public static object Load(string xaml)
        {
            // Malformed text ends in an XmlException from XDocument.Parse, and unknown types or
            // resource keys end in an InvalidOperationException, where Silverlight's
            // XamlReader.Load reports a XamlParseException for each. No component is passed, so
            // there is no root to find handlers on, and any event attribute throws.
            return XamlLoader.Load(XDocument.Parse(xaml).Root, null);
        }
    }

    /// <summary>
    /// One loader for XAML: elements by xmlns, attributes to properties, events to the root's methods,
    /// attached and property elements, content properties, keyed resources, {StaticResource}; {Binding} is left unset.
    /// </summary>
    internal class XamlLoader
    {
        private const string Presentation = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        private const string XamlNs = "http://schemas.microsoft.com/winfx/2006/xaml";
        private static readonly string[] PresentationNamespaces =
        {
            "System.Windows.Controls", "System.Windows", "System.Windows.Media", "System.Windows.Media.Imaging",
            "System.Windows.Media.Animation", "System.Windows.Shapes", "System.Windows.Controls.Primitives"
        };

        private static readonly Dictionary<string, Type> TypeCache = new Dictionary<string, Type>();
        private readonly object root;
        private readonly NameScope names = new NameScope();
        private readonly List<object> stack = new List<object>();

        private XamlLoader(object root)
        {
            this.root = root;
        }

        public static object Load(XElement element, object component)
        {
            var loader = new XamlLoader(component);
            object result = component ?? Activator.CreateInstance(ResolveType(element.Name.Namespace, element.Name.LocalName, element), true);
            var fe = result as FrameworkElement;
            if (fe != null)
            {
                fe.NameScope = loader.names;
            }

            loader.Fill(result, element);
            return result;
        }

        public static void LoadComponent(object component, Uri uri)
        {
            Load(Open(uri), component);
        }

        public static void LoadInto(ResourceDictionary dictionary, Uri uri)
        {
            Load(Open(uri), dictionary);
        }

        /// <summary>
        /// Sets a property by its XAML name ("Width", "Grid.Row"): a CLR property, else a DependencyProperty field, else an
        /// attached Owner.SetProp; strings are converted to the property's type. Unknown names are ignored.
        /// </summary>
        public static void SetMember(object target, string name, object value, XElement scope)
        {
            // An unknown name falls through every branch of Set with no effect, whereas
            // Silverlight's parser fails with a XamlParseException on a property it cannot find.
            new XamlLoader(null).Set(target, name, value, scope);
        }

        private static XElement Open(Uri uri)
        {
            var info = Application.GetResourceStream(uri);
            if (info == null)
            {
                throw new IOException("No XAML resource at " + uri.OriginalString);
            }

            using (var stream = info.Stream)
            {
                return XDocument.Load(stream).Root;
            }
        }

        private object Create(XElement e)
        {
            Type type = ResolveType(e.Name.Namespace, e.Name.LocalName, e);
            if (!e.HasElements && (type == typeof(string) || type.IsPrimitive))
            {
                return Convert(e.Value.Trim(), type, e);
            }

            object obj = Activator.CreateInstance(type, true);
            this.Fill(obj, e);
            return obj;
        }

        private void Fill(object obj, XElement e)
        {
            this.stack.Add(obj);
            try
            {
                var attributes = e.Attributes().Where(a => !a.IsNamespaceDeclaration).OrderBy(a => a.Name.LocalName == "Style" ? 0 : 1).ToList();
                foreach (var a in attributes)
                {
                    string ns = a.Name.NamespaceName;
                    string local = a.Name.LocalName;
                    if (ns == XamlNs)
                    {
                        if (local == "Name")
                        {
                            this.names.Register(a.Value, obj);
                            this.Set(obj, "Name", a.Value, e);
                        }

                        continue;
                    }

                    if (ns.Length > 0 && ns != Presentation && !ns.StartsWith("clr-namespace:"))
                    {
                        continue;
                    }

                    if (local == "Name")
                    {
                        this.names.Register(a.Value, obj);
                    }

                    EventInfo evt = local.Contains('.') ? null : obj.GetType().GetEvent(local);
                    object value = evt == null ? this.Markup(a.Value) : null;
                    if (evt != null)
                    {
                        this.Hook(obj, evt, a.Value);
                    }
                    else if (obj is Setter && local == "Property")
                    {
                        ((Setter)obj).PropertyName = a.Value;
                    }
                    else if (value != DependencyProperty.UnsetValue)
                    {
                        this.Set(obj, local, value, e);
                    }
                }

                var textChild = e.Nodes().OfType<XText>().FirstOrDefault(t => t.Value.Trim().Length > 0);
                if (textChild != null)
                {
                    this.AddContent(obj, textChild.Value.Trim());
                }

                foreach (var child in e.Elements())
                {
                    if (child.Name.LocalName.Contains('.'))
                    {
                        this.FillPropertyElement(obj, child);
                    }
                    else
                    {
                        object value = this.Create(child);
                        this.AddContent(obj, value, child);
                    }
                }
            }
            finally
            {
                this.stack.RemoveAt(this.stack.Count - 1);
            }
        }

        private void FillPropertyElement(object obj, XElement p)
        {
            string[] parts = p.Name.LocalName.Split('.');
            PropertyInfo prop = obj.GetType().GetProperty(parts[1]);
            if (prop == null)
            {
                // Attached property element, e.g. toolkit:GestureService.GestureListener.
                Type owner = ResolveType(p.Name.Namespace, parts[0], p);
                MethodInfo setter = owner.GetMethod("Set" + parts[1], BindingFlags.Public | BindingFlags.Static);
                MethodInfo getter = owner.GetMethod("Get" + parts[1], BindingFlags.Public | BindingFlags.Static);
                foreach (var child in p.Elements())
                {
                    if (setter != null)
                    {
                        setter.Invoke(null, new[] { obj, this.Create(child) });
                    }
                    else if (getter != null)
                    {
                        this.Fill(getter.Invoke(null, new[] { obj }), child);
                    }
                }

                return;
            }

            var values = p.Elements().Select(this.Create).ToList();
            object current = prop.CanRead ? prop.GetValue(obj) : null;
            bool single = values.Count == 1 && values[0] != null && prop.PropertyType.IsInstanceOfType(values[0]);
            if (prop.CanWrite && (single && (current == null || current.GetType() == values[0].GetType() || !(current is IEnumerable)) || values.Count == 0))
            {
                prop.SetValue(obj, values.Count == 0 ? this.Convert(p.Value.Trim(), prop.PropertyType, p) : values[0]);
                return;
            }

            var children = p.Elements().ToList();
            for (int i = 0; i < values.Count; i++)
            {
                this.AddTo(current, values[i], children[i]);
            }
        }

        private void AddContent(object obj, object value, XElement element = null)
        {
            if (obj is ResourceDictionary || (obj is IList && !(obj is UIElement)))
            {
                this.AddTo(obj, value, element);
                return;
            }

            var style = obj as Style;
            if (style != null)
            {
                style.Setters.Add((Setter)value);
                return;
            }

            PropertyInfo prop = ContentProperty(obj.GetType());
            if (prop == null)
            {
                throw new InvalidOperationException(obj.GetType().Name + " does not take content.");
            }

            object current = prop.GetValue(obj);
            if (current is IList && !prop.PropertyType.IsInstanceOfType(value))
            {
                this.AddTo(current, value, element);
            }
            else
            {
                prop.SetValue(obj, value is string ? this.Convert((string)value, prop.PropertyType, element) : value);
            }
        }

        private void AddTo(object collection, object value, XElement element)
        {
            var dictionary = collection as ResourceDictionary;
            if (dictionary != null)
            {
                object key = element == null ? null : (string)element.Attribute(XName.Get("Key", XamlNs)) ?? (string)element.Attribute(XName.Get("Name", XamlNs));
                if (key == null && value is Style)
                {
                    key = ((Style)value).TargetType;
                }

                dictionary[key] = value;
            }
            else
            {
                ((IList)collection).Add(value);
            }
        }

        private static PropertyInfo ContentProperty(Type type)
        {
            foreach (var name in new[] { "Children", "Content", "Child", "Items", "Text" })
            {
                var prop = type.GetProperty(name);
                if (prop != null)
                {
                    return prop;
                }
            }

            return null;
        }

        private void Hook(object obj, EventInfo evt, string method)
        {
            MethodInfo handler = null;
            for (Type t = this.root == null ? null : this.root.GetType(); t != null && handler == null; t = t.BaseType)
            {
                handler = t.GetMethod(method, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
            }

            if (handler == null)
            {
                throw new InvalidOperationException("No method " + method + " for event " + evt.Name + ".");
            }

            evt.AddEventHandler(obj, Delegate.CreateDelegate(evt.EventHandlerType, this.root, handler));
        }

        private void Set(object target, string name, object value, XElement scope)
        {
            int dot = name.IndexOf('.');
            if (dot > 0)
            {
                string prefixed = name.Substring(0, dot);
                int colon = prefixed.IndexOf(':');
                XNamespace ns = colon < 0 ? XNamespace.Get(Presentation) : scope.GetNamespaceOfPrefix(prefixed.Substring(0, colon));
                Type owner = ResolveType(ns, prefixed.Substring(colon + 1), scope);
                MethodInfo setter = owner.GetMethod("Set" + name.Substring(dot + 1), BindingFlags.Public | BindingFlags.Static);
                if (owner.IsInstanceOfType(target) && target.GetType().GetProperty(name.Substring(dot + 1)) != null)
                {
                    this.Set(target, name.Substring(dot + 1), value, scope);
                }
                else if (setter != null)
                {
                    Type type = setter.GetParameters()[1].ParameterType;
                    setter.Invoke(null, new[] { target, value is string ? this.Convert((string)value, type, scope) : value });
                }

                return;
            }

            PropertyInfo prop = target.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
            if (prop != null && prop.CanWrite)
            {
                prop.SetValue(target, value is string ? this.Convert((string)value, prop.PropertyType, scope) : value);
                return;
            }

            var field = target.GetType().GetField(name + "Property", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);
            var dp = field == null ? null : field.GetValue(null) as DependencyProperty;
            if (dp != null && target is DependencyObject)
            {
                ((DependencyObject)target).SetValue(dp, value is string ? this.Convert((string)value, dp.PropertyType, scope) : value);
            }
        }

        /// <summary>
        /// Resolves {StaticResource k} and {x:Null}; other extensions give UnsetValue (the property is left alone).
        /// </summary>
        private object Markup(string text)
        {
            if (!text.StartsWith("{"))
            {
                return text;
            }

            // The key is the second word as written, so the ResourceKey=name form that Silverlight
            // also accepts is looked up with the whole text "ResourceKey=name" as the key. A value
            // opening with the {} escape is read as an unknown extension and left unset, where
            // Silverlight sets the text that follows the escape.
            string[] words = text.Trim('{', '}').Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            return words[0] == "StaticResource" ? this.FindResource(words[1]) : words[0] == "x:Null" ? null : DependencyProperty.UnsetValue;
        }

        /// <summary>
        /// A key in the resources of the elements being built (innermost first), then the application's.
        /// </summary>
        private object FindResource(string key)
        {
            for (int i = this.stack.Count - 1; i >= 0; i--)
            {
                var dictionary = this.stack[i] as ResourceDictionary ?? (this.stack[i] is Application ? ((Application)this.stack[i]).Resources : null);
                var fe = this.stack[i] as FrameworkElement;
                if (fe != null)
                {
                    object found = fe.FindResource(key);
                    if (found != null)
                    {
                        return found;
                    }
                }
                else if (dictionary != null && dictionary.Contains(key))
                {
                    return dictionary[key];
                }
            }

            var app = Application.Current;
            if (app != null && app.Resources.Contains(key))
            {
                return app.Resources[key];
            }

            throw new InvalidOperationException("Cannot find a resource with the key " + key + ".");
        }

        private object Convert(string s, Type type, XElement scope)
        {
            if (type == typeof(string) || type == typeof(object))
            {
                return s;
            }

            Type nullable = Nullable.GetUnderlyingType(type);
            if (nullable != null)
            {
                type = nullable;
            }

            var inv = CultureInfo.InvariantCulture;
            string[] n = s.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (type.IsEnum)
            {
                return Enum.Parse(type, s, true);
            }

            if (type == typeof(double))
            {
                return s == "Auto" ? double.NaN : double.Parse(s, inv);
            }

            if (type == typeof(Thickness))
            {
                var v = n.Select(t => double.Parse(t, inv)).ToArray();
                return v.Length == 1 ? new Thickness(v[0]) : v.Length == 2 ? new Thickness(v[0], v[1], v[0], v[1]) : new Thickness(v[0], v[1], v[2], v[3]);
            }

            if (type == typeof(GridLength))
            {
                if (s == "Auto")
                {
                    return GridLength.Auto;
                }

                return s.EndsWith("*") ? new GridLength(s == "*" ? 1 : double.Parse(s.TrimEnd('*'), inv), GridUnitType.Star) : new GridLength(double.Parse(s, inv));
            }

            if (type == typeof(Point))
            {
                return new Point(double.Parse(n[0], inv), double.Parse(n[1], inv));
            }

            if (type == typeof(Uri))
            {
                return new Uri(s, UriKind.RelativeOrAbsolute);
            }

            if (type == typeof(Type))
            {
                int colon = s.IndexOf(':');
                return ResolveType(colon < 0 ? scope.GetDefaultNamespace() : scope.GetNamespaceOfPrefix(s.Substring(0, colon)), s.Substring(colon + 1), scope);
            }

            Type colorType = typeof(UIElement).Assembly.GetType("System.Windows.Media.Color");
            if (type == colorType || (colorType != null && type.IsAssignableFrom(typeof(UIElement).Assembly.GetType("System.Windows.Media.SolidColorBrush"))))
            {
                object color = ParseColor(s, colorType);
                return type == colorType ? color : Activator.CreateInstance(typeof(UIElement).Assembly.GetType("System.Windows.Media.SolidColorBrush"), color);
            }

            if (type.Name == "ImageSource")
            {
                return Activator.CreateInstance(typeof(UIElement).Assembly.GetType("System.Windows.Media.Imaging.BitmapImage"), new Uri(s, UriKind.RelativeOrAbsolute));
            }

            MethodInfo addPoint = type.GetMethod("Add", new[] { typeof(Point) });
            if (addPoint != null)
            {
                object points = Activator.CreateInstance(type);
                for (int i = 0; i + 1 < n.Length; i += 2)
                {
                    addPoint.Invoke(points, new object[] { new Point(double.Parse(n[i], inv), double.Parse(n[i + 1], inv)) });
                }

                return points;
            }

            ConstructorInfo fromString = type.GetConstructor(new[] { typeof(string) });
            if (fromString != null)
            {
                return fromString.Invoke(new object[] { s });
            }

            return TypeDescriptor.GetConverter(type).ConvertFromInvariantString(s);
        }

        private static object ParseColor(string s, Type colorType)
        {
            if (!s.StartsWith("#"))
            {
                // Names come only from the static properties of this assembly's Colors type,
                // matched case-insensitively. Silverlight XAML accepts the full set of named
                // colors, which is more than its own Colors class exposes.
                var named = typeof(UIElement).Assembly.GetType("System.Windows.Media.Colors").GetProperty(s, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
                if (named == null)
                {
                    throw new InvalidOperationException("Unknown color " + s + ".");
                }

                return named.GetValue(null);
            }

            uint v = uint.Parse(s.Substring(1), NumberStyles.HexNumber);
            if (s.Length <= 7)
            {
                v |= 0xFF000000;
            }

            return colorType.GetMethod("FromArgb").Invoke(null, new object[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v });
        }

        /// <summary>
        /// clr-namespace:NS[;assembly=A] → NS.name in a loaded (or loadable) assembly; the presentation namespace → the System.Windows namespaces here.
        /// </summary>
        private static Type ResolveType(XNamespace ns, string name, XElement scope)
        {
            string uri = ns.NamespaceName;
            string key = uri + "|" + name;
            Type found;
            lock (TypeCache)
            {
                if (TypeCache.TryGetValue(key, out found))
                {
                    return found;
                }
            }

            if (uri == XamlNs)
            {
                found = Type.GetType("System." + name);
            }
            else if (uri.StartsWith("clr-namespace:"))
            {
                string[] parts = uri.Substring(14).Split(';');
                string full = parts[0] + "." + name;
                string asm = parts.Length > 1 && parts[1].StartsWith("assembly=") ? parts[1].Substring(9) : null;
                if (asm != null)
                {
                    Application.FindAssembly(asm);
                }

                // Without assembly=, every loaded assembly is searched for the full name, where
                // Silverlight looks only in the assembly that holds the XAML.
                found = FindLoaded(full);
                if (found == null)
                {
                    foreach (var a in AppDomain.CurrentDomain.GetAssemblies().ToList())
                    {
                        foreach (var r in a.GetReferencedAssemblies())
                        {
                            Application.FindAssembly(r.Name);
                        }
                    }

                    found = FindLoaded(full);
                }
            }
            else
            {
                // Any namespace URI other than the x: and clr-namespace ones lands here and is
                // looked up only in this assembly. Silverlight also maps URIs that other
                // assemblies declare with XmlnsDefinitionAttribute.
                var own = typeof(UIElement).Assembly;
                found = PresentationNamespaces.Select(n => own.GetType(n + "." + name)).FirstOrDefault(t => t != null);
            }

            if (found == null)
            {
                throw new InvalidOperationException("Unknown type " + name + " in " + uri + ".");
            }

            lock (TypeCache)
            {
                TypeCache[key] = found;
            }

            return found;
        }

        private static Type FindLoaded(string fullName)
        {
            foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
            {
                var t = a.GetType(fullName);
                if (t != null)
                {
                    return t;
                }
            }

            return null;
        }
    }
}
