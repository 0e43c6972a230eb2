// Stand-in for Silverlight's XAML parser (Application.LoadComponent and the theme lookup): builds the objects a .xaml file describes (attributes, property elements, content,
// attached properties, events wired to the root's methods, x:Name and x:Key, resources,
// {Binding}, {StaticResource}, {TemplateBinding}, {x:Null}, styles and setters); templates keep
// their XAML and are built again each time they are used.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Xml.Linq;

namespace System.Windows.Markup
{
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    /// <summary>The state of one reading: the root object, its names and the resources in reach.</summary>
    internal sealed class XamlReaderContext
    {
        public const string Presentation = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        public const string XamlNs = "http://schemas.microsoft.com/winfx/2006/xaml";

        static readonly string[] presentationNamespaces =
        {
            "System.Windows", "System.Windows.Controls", "System.Windows.Controls.Primitives",
            "System.Windows.Media", "System.Windows.Media.Animation", "System.Windows.Media.Imaging",
            "System.Windows.Documents", "System.Windows.Data", "System.Windows.Input", "System.Windows.Markup"
        };

        static readonly Dictionary<string, Type> typeCache = new Dictionary<string, Type>();

        readonly object component;
        readonly Assembly local;
        readonly List<ResourceDictionary> resources = new List<ResourceDictionary>();
        DependencyObject templatedParent;
        FrameworkElement scopeRoot;
        Dictionary<string, object> names = new Dictionary<string, object>();

        public XamlReaderContext(object component, Assembly local)
        {
            this.component = component;
            this.local = local ?? (component != null ? component.GetType().Assembly : null);
        }

        // entry points --------------------------------------------------------------------

        public static void LoadComponent(object component, Uri resourceLocator)
        {
            var assembly = component.GetType().Assembly;
            var xaml = ReadResource(assembly, resourceLocator.OriginalString);
            if (xaml == null) throw new XamlParseException("No XAML resource " + resourceLocator.OriginalString + " in " + assembly.GetName().Name);
            var ctx = new XamlReaderContext(component, assembly);
            ctx.rootIsComponent = true;
            ctx.Build(xaml, null);
        }

        public static ResourceDictionary LoadGenericTheme(Assembly assembly)
        {
            var xaml = ReadResource(assembly, "Themes/generic.xaml");
            if (xaml == null) return null;
            var ctx = new XamlReaderContext(null, assembly);
            return ctx.Build(xaml, null) as ResourceDictionary;
        }

        /// <summary>Builds a template's tree, with its own names, for that templated parent.</summary>
        public static object BuildTemplate(FrameworkTemplate template, DependencyObject templatedParent)
        {
            var scope = template.Scope;
            var ctx = new XamlReaderContext(scope.component, scope.local);
            ctx.resources.AddRange(scope.resources);
            ctx.templatedParent = templatedParent;
            ctx.names = new Dictionary<string, object>();
            var root = ctx.Build(template.Content, null);
            var fe = root as FrameworkElement;
            if (fe != null) fe.NameScope = ctx.names;
            return root;
        }

        static XElement ReadResource(Assembly assembly, string locator)
        {
            // "/Assembly;component/Folder/File.xaml" or "Folder/File.xaml"
            var path = locator;
            int marker = path.IndexOf(";component/", StringComparison.OrdinalIgnoreCase);
            if (marker >= 0) path = path.Substring(marker + ";component/".Length);
            path = path.TrimStart('/').Replace('\\', '/');
            var name = assembly.GetManifestResourceNames().FirstOrDefault(n => string.Equals(n.Replace('\\', '/'), path, StringComparison.OrdinalIgnoreCase));
            if (name == null) return null;
            using (var stream = assembly.GetManifestResourceStream(name))
                return XDocument.Load(stream, LoadOptions.SetLineInfo).Root;
        }

        /// <summary>A type named as in a Setter or TargetType: "Button", "local:Foo", "x:Type local:Foo".</summary>
        public static Type ResolveTypeName(string name, XamlReaderContext scope)
        {
            return scope == null ? FindType(Presentation, name, null) : scope.ResolveQualified(name, scope.lastElement);
        }

        XElement lastElement;
        bool rootIsComponent;

        Type ResolveQualified(string name, XElement context)
        {
            name = name.Trim();
            string prefix = "";
            int colon = name.IndexOf(':');
            if (colon >= 0)
            {
                prefix = name.Substring(0, colon);
                name = name.Substring(colon + 1);
            }
            var ns = context == null ? null : context.GetNamespaceOfPrefix(prefix == "" ? null : prefix) ?? (prefix == "" ? context.GetDefaultNamespace() : null);
            return FindType(ns == null || ns == XNamespace.None ? Presentation : ns.NamespaceName, name, local);
        }

        static Type FindType(string xmlns, string name, Assembly local)
        {
            var key = xmlns + "|" + name;
            lock (typeCache)
            {
                Type cached;
                if (typeCache.TryGetValue(key, out cached)) return cached;
            }
            Type found = null;
            if (xmlns == Presentation || xmlns == "http://schemas.microsoft.com/client/2007")
            {
                var own = typeof(XamlReaderContext).Assembly;
                foreach (var ns in presentationNamespaces)
                    if ((found = own.GetType(ns + "." + name)) != null) break;
            }
            else if (xmlns.StartsWith("clr-namespace:"))
            {
                var clr = xmlns.Substring("clr-namespace:".Length);
                int semi = clr.IndexOf(';');
                if (semi >= 0) clr = clr.Substring(0, semi);
                var full = clr + "." + name;
                if (local != null) found = local.GetType(full);
                if (found == null)
                    foreach (var a in AllAssemblies(local))
                        if ((found = a.GetType(full)) != null) break;
            }
            else if (xmlns == "http://schemas.microsoft.com/expression/2010/interactivity")
            {
                foreach (var a in AllAssemblies(local))
                    if ((found = a.GetType("System.Windows.Interactivity." + name)) != null) break;
            }
            if (found != null)
                lock (typeCache) typeCache[key] = found;
            return found;
        }

        static IEnumerable<Assembly> AllAssemblies(Assembly local)
        {
            var seen = new HashSet<string>();
            var queue = new Queue<Assembly>(AppDomain.CurrentDomain.GetAssemblies());
            if (local != null) queue.Enqueue(local);
            while (queue.Count > 0)
            {
                var a = queue.Dequeue();
                if (!seen.Add(a.FullName)) continue;
                yield return a;
                if (a.IsDynamic) continue;
                foreach (var r in a.GetReferencedAssemblies())
                {
                    if (seen.Contains(r.FullName) || r.Name.StartsWith("System") || r.Name.StartsWith("Microsoft.") && r.Name.StartsWith("Microsoft.CSharp")) continue;
                    Assembly loaded = null;
                    try { loaded = Assembly.Load(r); }
                    catch (Exception) { }
                    if (loaded != null) queue.Enqueue(loaded);
                }
            }
        }

        // building --------------------------------------------------------------------------

        /// <summary>Builds the object an element describes; the first element of a component reading is the component itself.</summary>
        public object Build(XElement el, object parent)
        {
            lastElement = el;
            var type = ResolveElementType(el);
            if (type == null) throw new XamlParseException("Unknown element " + el.Name + LineOf(el));
            object obj;
            if (rootIsComponent)
            {
                obj = component;
                rootIsComponent = false;
            }
            else if (!el.HasElements && !el.Attributes().Any(a => !a.IsNamespaceDeclaration) && !string.IsNullOrWhiteSpace(el.Value) && !HasContentProperty(type))
                return XamlValues.ConvertTo(el.Value.Trim(), type);
            else obj = Create(type, el);

            var d = obj as DependencyObject;
            var fe = obj as FrameworkElement;
            if (d != null && templatedParent != null) d.TemplatedParent = templatedParent;
            if (scopeRoot == null && fe != null)
            {
                scopeRoot = fe;
                fe.NameScope = names;
            }
            if (d != null && fe == null && parent is DependencyObject) d.InheritanceContext = (DependencyObject)parent;

            var name = (string)el.Attribute(XName.Get("Name", XamlNs)) ?? (fe != null ? (string)el.Attribute("Name") : null);
            if (name != null)
            {
                // A repeated name replaces the earlier entry here, while Silverlight's parser
                // fails when a name already exists in the same namescope.
                names[name] = obj;
                var namePi = fe != null ? null : type.GetProperty("Name");
                if (fe != null) fe.Name = name;
                else if (namePi != null && namePi.PropertyType == typeof(string) && namePi.CanWrite) namePi.SetValue(obj, name, null);
            }

            var template = obj as FrameworkTemplate;
            if (template != null)
            {
                ApplyAttributes(el, obj, type);
                // Only the first child that is not a property element becomes the template's tree,
                // and any further children are dropped; Silverlight rejects a template with more
                // than one root element.
                template.Content = el.Elements().FirstOrDefault(c => !c.Name.LocalName.Contains("."));
                template.Scope = Snapshot();
                return obj;
            }

            // an element's own resources are in reach of everything under it
            var ownResources = el.Elements().FirstOrDefault(c => c.Name.LocalName.EndsWith(".Resources"));
            int resourceMark = resources.Count;
            if (ownResources != null && fe != null)
            {
                resources.Add(fe.Resources);
                FillCollection(fe.Resources, ownResources, obj);
            }

            ApplyAttributes(el, obj, type);

            var content = new List<object>();
            foreach (var node in el.Nodes())
            {
                var child = node as XElement;
                if (child != null)
                {
                    if (child == ownResources) continue;
                    if (child.Name.LocalName.Contains("."))
                    {
                        SetPropertyElement(obj, type, child);
                        continue;
                    }
                    if (child.Name.Namespace == XamlNs) continue;
                    content.Add(child);
                }
                else
                {
                    var text = node as XText;
                    if (text != null && !string.IsNullOrWhiteSpace(text.Value)) content.Add(text.Value.Trim());
                }
            }
            if (content.Count > 0) SetContent(obj, type, content);
            if (resources.Count > resourceMark) resources.RemoveRange(resourceMark, resources.Count - resourceMark);
            return obj;
        }

        XamlReaderContext Snapshot()
        {
            var copy = new XamlReaderContext(component, local);
            copy.resources.AddRange(resources);
            return copy;
        }

        Type ResolveElementType(XElement el)
        {
            return FindType(el.Name.NamespaceName, el.Name.LocalName, local);
        }

        static string LineOf(XElement el)
        {
            var info = (System.Xml.IXmlLineInfo)el;
            return info.HasLineInfo() ? " at line " + info.LineNumber : "";
        }

        static bool HasContentProperty(Type type)
        {
            return type.GetCustomAttributes(typeof(ContentPropertyAttribute), true).Length > 0 || typeof(IList).IsAssignableFrom(type) || typeof(IDictionary).IsAssignableFrom(type);
        }

        static object Create(Type type, XElement el)
        {
            if (type == typeof(string)) return el.Value;
            try
            {
                return Activator.CreateInstance(type, true);
            }
            catch (MissingMethodException)
            {
                throw new XamlParseException("Cannot create " + type.FullName);
            }
        }

        void ApplyAttributes(XElement el, object obj, Type type)
        {
            foreach (var attr in el.Attributes())
            {
                if (attr.IsNamespaceDeclaration) continue;
                var ns = attr.Name.Namespace;
                if (ns == XamlNs) continue;
                // Attributes in these other namespaces are dropped whether or not mc:Ignorable
                // names them; Silverlight's parser skips only the prefixes that mc:Ignorable lists
                // and fails on any other unknown namespace.
                if (ns != XNamespace.None && ns != Presentation && !ns.NamespaceName.StartsWith("clr-namespace:")) continue; // designer and other ignorable namespaces
                var local = attr.Name.LocalName;
                // Setter.Property stays as text here and is resolved later against the styled
                // element through ResolveProperty, so an unknown name gives no error while
                // reading; Silverlight resolves it against the Style's TargetType as it parses and
                // fails on a name it cannot find.
                if (obj is Setter && local == "Property")
                {
                    ((Setter)obj).PropertyName = attr.Value;
                    ((Setter)obj).Scope = Snapshot();
                    ((Setter)obj).Scope.lastElement = el;
                    continue;
                }
                if ((obj is Style || obj is ControlTemplate) && local == "TargetType")
                {
                    var t = ResolveQualified(attr.Value, el);
                    type.GetProperty(local).SetValue(obj, t, null);
                    continue;
                }
                if (local == "Name" && obj is FrameworkElement) continue;
                if (local.Contains("."))
                {
                    SetAttached(obj, el, attr.Name.Namespace == XNamespace.None ? null : attr.Name.Namespace.NamespaceName, local, attr.Value);
                    continue;
                }
                var ev = type.GetEvent(local);
                if (ev != null)
                {
                    Hook(obj, ev, attr.Value);
                    continue;
                }
                SetMember(obj, type, local, attr.Value, el);
            }
        }

        void Hook(object obj, EventInfo ev, string handlerName)
        {
            if (component == null) return;
            var method = component.GetType().GetMethod(handlerName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy);
            if (method == null) throw new XamlParseException("No handler " + handlerName + " on " + component.GetType().Name);
            ev.AddEventHandler(obj, Delegate.CreateDelegate(ev.EventHandlerType, component, method));
        }

        /// <summary>Sets a property written as an attribute: a markup extension or a converted string.</summary>
        void SetMember(object obj, Type type, string name, string text, XElement el)
        {
            var d = obj as DependencyObject;
            var dp = d == null ? null : DependencyProperty.Find(type, name);
            var pi = type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.FlattenHierarchy);
            if (pi == null && dp == null)
            {
                pi = type.GetProperties(BindingFlags.Public | BindingFlags.Instance).FirstOrDefault(p => p.Name == name);
                if (pi == null) throw new XamlParseException("No property " + name + " on " + type.Name);
            }
            var propertyType = dp != null ? dp.PropertyType : pi.PropertyType;
            object value;
            if (IsMarkup(text))
            {
                var ext = ParseMarkup(text, el);
                var binding = ext as Binding;
                if (binding != null)
                {
                    if (dp != null && !(obj is Setter)) BindingOperations.SetBinding(d, dp, binding);
                    else if (pi != null && pi.PropertyType.IsAssignableFrom(typeof(Binding))) pi.SetValue(obj, binding, null);
                    return;
                }
                value = ext;
            }
            else
            {
                value = text.StartsWith("{}") ? text.Substring(2) : text;
            }
            if (obj is Setter && name == "Value")
            {
                ((Setter)obj).Value = value;
                return;
            }
            Assign(obj, dp, pi, value);
        }

        static void Assign(object obj, DependencyProperty dp, PropertyInfo pi, object value)
        {
            var propertyType = dp != null ? dp.PropertyType : pi.PropertyType;
            var converted = ConvertFor(value, propertyType, pi);
            if (dp != null) ((DependencyObject)obj).SetValue(dp, converted);
            else if (pi.CanWrite) pi.SetValue(obj, converted, null);
            else throw new XamlParseException("Property " + pi.Name + " is read-only");
        }

        static object ConvertFor(object value, Type propertyType, PropertyInfo pi)
        {
            var s = value as string;
            if (s != null && pi != null)
            {
                var attr = (TypeConverterAttribute)pi.GetCustomAttributes(typeof(TypeConverterAttribute), true).FirstOrDefault();
                if (attr != null)
                {
                    var converter = (TypeConverter)Activator.CreateInstance(Type.GetType(attr.ConverterTypeName, true));
                    return converter.ConvertFromString(s);
                }
            }
            return XamlValues.ConvertTo(value, propertyType);
        }

        void SetAttached(object obj, XElement el, string xmlns, string qualified, string text)
        {
            int dot = qualified.LastIndexOf('.');
            var ownerName = qualified.Substring(0, dot);
            var propName = qualified.Substring(dot + 1);
            var owner = FindType(xmlns ?? el.GetDefaultNamespace().NamespaceName, ownerName, local) ?? FindType(Presentation, ownerName, local);
            if (owner == null) throw new XamlParseException("Unknown type " + ownerName);
            if (owner == typeof(Storyboard) && obj is Timeline)
            {
                if (propName == "TargetName") Storyboard.SetTargetName((Timeline)obj, text);
                else if (propName == "TargetProperty") Storyboard.SetTargetProperty((Timeline)obj, new PropertyPath(text));
                return;
            }
            if (owner.IsAssignableFrom(obj.GetType()) && owner.GetEvent(propName) != null)
            {
                Hook(obj, owner.GetEvent(propName), text);
                return;
            }
            var dp = DependencyProperty.Find(owner, propName);
            object value = IsMarkup(text) ? ParseMarkup(text, el) : text;
            if (dp != null && obj is DependencyObject)
            {
                if (value is Binding) BindingOperations.SetBinding((DependencyObject)obj, dp, (Binding)value);
                else ((DependencyObject)obj).SetValue(dp, XamlValues.ConvertTo(value, dp.PropertyType));
                return;
            }
            var setter = owner.GetMethod("Set" + propName, BindingFlags.Public | BindingFlags.Static);
            if (setter == null)
            {
                // Owner.Property on the element's own type (a property written with its class)
                var pi = owner.GetProperty(propName);
                if (pi != null && owner.IsInstanceOfType(obj))
                {
                    Assign(obj, null, pi, value);
                    return;
                }
                throw new XamlParseException("No attached property " + qualified);
            }
            var ptype = setter.GetParameters()[1].ParameterType;
            setter.Invoke(null, new[] { obj, XamlValues.ConvertTo(value, ptype) });
        }

        void SetPropertyElement(object obj, Type type, XElement propertyElement)
        {
            var local = propertyElement.Name.LocalName;
            int dot = local.LastIndexOf('.');
            var ownerName = local.Substring(0, dot);
            var propName = local.Substring(dot + 1);
            var owner = FindType(propertyElement.Name.NamespaceName, ownerName, this.local) ?? type;
            var children = propertyElement.Elements().ToList();

            if (obj is Setter && propName == "Value")
            {
                var first = children.FirstOrDefault();
                if (first != null) ((Setter)obj).Value = Build(first, obj);
                return;
            }

            var d = obj as DependencyObject;
            bool attached = !owner.IsAssignableFrom(type);
            PropertyInfo pi = attached ? null : type.GetProperty(propName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.FlattenHierarchy) ?? type.GetProperties().FirstOrDefault(p => p.Name == propName);
            DependencyProperty dp = DependencyProperty.Find(owner, propName);
            MethodInfo getter = attached ? owner.GetMethod("Get" + propName, BindingFlags.Public | BindingFlags.Static) : null;

            object existing = null;
            if (pi != null && pi.CanRead) existing = pi.GetValue(obj, null);
            else if (getter != null) existing = getter.Invoke(null, new[] { obj });
            else if (dp != null && d != null) existing = d.GetValue(dp);

            var propertyType = pi != null ? pi.PropertyType : dp != null ? dp.PropertyType : getter != null ? getter.ReturnType : typeof(object);
            bool isCollection = existing != null && (existing is IList || existing is IDictionary) && !(existing is string);
            if (isCollection && !(children.Count == 1 && propertyType.IsAssignableFrom(ResolveElementType(children[0]) ?? typeof(void)) && (pi == null || pi.CanWrite)))
            {
                FillCollection(existing, propertyElement, obj);
                return;
            }
            object value;
            if (children.Count == 0)
            {
                value = propertyElement.Value.Trim();
            }
            else
            {
                value = Build(children[0], obj);
            }
            if (dp != null && d != null) d.SetValue(dp, XamlValues.ConvertTo(value, dp.PropertyType));
            else if (pi != null) Assign(obj, null, pi, value);
            else
            {
                var setter = owner.GetMethod("Set" + propName, BindingFlags.Public | BindingFlags.Static);
                if (setter == null) throw new XamlParseException("No property " + local);
                setter.Invoke(null, new[] { obj, XamlValues.ConvertTo(value, setter.GetParameters()[1].ParameterType) });
            }
        }

        /// <summary>Adds the built children to a list or (by x:Key, x:Name or target type) a dictionary.</summary>
        void FillCollection(object collection, XElement container, object owner)
        {
            var dictionary = collection as IDictionary;
            var list = collection as IList;
            foreach (var child in container.Elements())
            {
                if (child.Name.LocalName.Contains(".")) continue;
                var item = Build(child, owner);
                if (dictionary != null)
                {
                    object key = (string)child.Attribute(XName.Get("Key", XamlNs)) ?? (string)child.Attribute(XName.Get("Name", XamlNs));
                    if (key == null && item is Style) key = ((Style)item).TargetType;
                    // An item with no x:Key, no x:Name and no Style TargetType is built and then
                    // left out here, whereas Silverlight's parser reports an error for a resource
                    // without a key.
                    if (key == null) continue;
                    dictionary[key] = item;
                    var sb = item as Storyboard;
                    if (sb != null && owner is FrameworkElement) sb.Scope = (FrameworkElement)owner;
                    if (item is DependencyObject && !(item is FrameworkElement) && owner is DependencyObject) ((DependencyObject)item).InheritanceContext = (DependencyObject)owner;
                }
                else if (list != null)
                {
                    list.Add(item);
                }
                else
                {
                    var add = collection.GetType().GetMethod("Add");
                    if (add != null) add.Invoke(collection, new[] { item });
                }
            }
        }

        void SetContent(object obj, Type type, List<object> content)
        {
            var attr = (ContentPropertyAttribute)type.GetCustomAttributes(typeof(ContentPropertyAttribute), true).FirstOrDefault();
            if (attr == null)
            {
                if (obj is IList || obj is IDictionary)
                {
                    if (obj is ResourceDictionary) resources.Add((ResourceDictionary)obj);
                    foreach (var c in content)
                    {
                        var el = c as XElement;
                        if (el == null) continue;
                        var item = Build(el, obj);
                        if (obj is IDictionary)
                        {
                            object key = (string)el.Attribute(XName.Get("Key", XamlNs)) ?? (string)el.Attribute(XName.Get("Name", XamlNs));
                            if (key == null && item is Style) key = ((Style)item).TargetType;
                            ((IDictionary)obj)[key] = item;
                            if (item is Storyboard && scopeRoot != null) ((Storyboard)item).Scope = scopeRoot;
                        }
                        else ((IList)obj).Add(item);
                    }
                    return;
                }
                throw new XamlParseException(type.Name + " has no content property");
            }
            var d = obj as DependencyObject;
            var dp = d == null ? null : DependencyProperty.Find(type, attr.Name);
            var pi = type.GetProperty(attr.Name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.FlattenHierarchy) ?? type.GetProperties().First(p => p.Name == attr.Name);
            var existing = pi.CanRead ? pi.GetValue(obj, null) : null;
            if (obj is TextBlock && content.All(c => c is string))
            {
                ((TextBlock)obj).Text = string.Join(" ", content.Cast<string>());
                return;
            }
            bool collection = existing != null && (existing is IList || existing is IDictionary) && !(existing is string) && !pi.PropertyType.IsAssignableFrom(typeof(string));
            if (collection)
            {
                foreach (var c in content)
                {
                    var item = c is XElement ? Build((XElement)c, obj) : (obj is TextBlock ? (object)new Documents.Run { Text = (string)c } : c);
                    if (existing is IList) ((IList)existing).Add(item);
                }
                return;
            }
            var first = content[0];
            var value = first is XElement ? Build((XElement)first, obj) : first;
            Assign(obj, dp, pi, value);
        }

        // markup extensions --------------------------------------------------------------------

        static bool IsMarkup(string text)
        {
            return text.StartsWith("{") && !text.StartsWith("{}") && text.EndsWith("}");
        }

        object ParseMarkup(string text, XElement el)
        {
            var inner = text.Substring(1, text.Length - 2).Trim();
            int space = inner.IndexOfAny(new[] { ' ', ',' });
            var kind = space < 0 ? inner : inner.Substring(0, space);
            var rest = space < 0 ? "" : inner.Substring(space + 1).Trim();
            var args = SplitArgs(rest);
            switch (kind)
            {
                case "Binding":
                    return MakeBinding(args, el);
                case "TemplateBinding":
                    return new Binding(args.Count > 0 ? args[0].Value : "") { RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent) };
                case "StaticResource":
                    return FindResource(args[0].Value);
                case "x:Null":
                    return null;
                case "x:Type":
                    return ResolveQualified(args[0].Value, el);
                // x:Static is read here from a public static field or property; Silverlight's XAML
                // has no x:Static, and its parser rejects it.
                case "x:Static":
                    {
                        var v = args[0].Value;
                        int dot = v.LastIndexOf('.');
                        var t = ResolveQualified(v.Substring(0, dot), el);
                        var m = v.Substring(dot + 1);
                        var f = t.GetField(m, BindingFlags.Public | BindingFlags.Static);
                        return f != null ? f.GetValue(null) : t.GetProperty(m, BindingFlags.Public | BindingFlags.Static).GetValue(null, null);
                    }
                case "RelativeSource":
                    return new RelativeSource((RelativeSourceMode)Enum.Parse(typeof(RelativeSourceMode), args[0].Value));
                default:
                    throw new XamlParseException("Unknown markup extension " + kind);
            }
        }

        sealed class Arg
        {
            public string Name;
            public string Value;
        }

        static List<Arg> SplitArgs(string text)
        {
            var result = new List<Arg>();
            var sb = new StringBuilder();
            int depth = 0;
            var parts = new List<string>();
            foreach (var ch in text)
            {
                if (ch == '{') depth++;
                if (ch == '}') depth--;
                if (ch == ',' && depth == 0)
                {
                    parts.Add(sb.ToString());
                    sb.Clear();
                    continue;
                }
                sb.Append(ch);
            }
            if (sb.Length > 0) parts.Add(sb.ToString());
            foreach (var p in parts)
            {
                var part = p.Trim();
                if (part == "") continue;
                int eq = part.IndexOf('=');
                int brace = part.IndexOf('{');
                if (eq > 0 && (brace < 0 || eq < brace)) result.Add(new Arg { Name = part.Substring(0, eq).Trim(), Value = Unquote(part.Substring(eq + 1).Trim()) });
                else result.Add(new Arg { Value = Unquote(part) });
            }
            return result;
        }

        static string Unquote(string s)
        {
            if (s.Length >= 2 && (s[0] == '\'' && s[s.Length - 1] == '\'')) return s.Substring(1, s.Length - 2);
            return s;
        }

        Binding MakeBinding(List<Arg> args, XElement el)
        {
            var b = new Binding();
            foreach (var a in args)
            {
                var value = a.Value;
                // Only Path, Mode, Converter, ConverterParameter, ElementName, Source and
                // RelativeSource are read. Any other part, such as StringFormat, FallbackValue,
                // TargetNullValue or UpdateSourceTrigger, is dropped here without an error, while
                // Silverlight's binding applies it.
                switch (a.Name)
                {
                    case null:
                    case "Path": b.Path = new PropertyPath(value); break;
                    case "Mode": b.Mode = (BindingMode)Enum.Parse(typeof(BindingMode), value); break;
                    case "Converter": b.Converter = (IValueConverter)(IsMarkup(value) ? ParseMarkup(value, el) : FindResource(value)); break;
                    case "ConverterParameter": b.ConverterParameter = IsMarkup(value) ? ParseMarkup(value, el) : value; break;
                    case "ElementName": b.ElementName = value; break;
                    case "Source": b.Source = IsMarkup(value) ? ParseMarkup(value, el) : value; break;
                    case "RelativeSource": b.RelativeSource = (RelativeSource)ParseMarkup(value, el); break;
                }
            }
            return b;
        }

        object FindResource(string key)
        {
            for (int i = resources.Count - 1; i >= 0; i--)
                if (resources[i].Contains(key)) return resources[i][key];
            if (component is FrameworkElement)
            {
                var found = FrameworkElement.FindResource((FrameworkElement)component, key);
                if (found != null) return found;
            }
            var app = Application.Current;
            if (app != null && app.Resources.Contains(key)) return app.Resources[key];
            if (templatedParent != null)
            {
                var found = FrameworkElement.FindResource(templatedParent, key);
                if (found != null) return found;
            }
            throw new XamlParseException("No resource " + key);
        }
    }

    /// <summary>
    /// Carries only a message here, whereas Silverlight's XamlParseException also exposes
    /// LineNumber and LinePosition; a position shows only where a message includes the text from
    /// LineOf.
    /// </summary>
    public class XamlParseException : Exception
    {
        public XamlParseException(string message) : base(message)
        {
        }
    }

    /// <summary>Turns XAML attribute text (or any value) into a property's type.</summary>
    internal static class XamlValues
    {
        static readonly CultureInfo inv = CultureInfo.InvariantCulture;

        public static object ConvertTo(object value, Type type)
        {
            if (type == typeof(object) || type == null) return value;
            if (value == null) return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
            if (type.IsInstanceOfType(value)) return value;
            var under = Nullable.GetUnderlyingType(type);
            if (under != null) return ConvertTo(value, under);
            var s = value as string;
            if (s != null) return FromString(s.Trim(), type);
            if (type == typeof(string)) return Convert.ToString(value, CultureInfo.CurrentCulture);
            if (type.IsEnum) return Enum.ToObject(type, value);
            if (value is Color && typeof(Brush).IsAssignableFrom(type)) return new SolidColorBrush((Color)value);
            if (value is TimeSpan && type == typeof(Duration)) return new Duration((TimeSpan)value);
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(type)) return Convert.ChangeType(value, type, CultureInfo.CurrentCulture);
            return value;
        }

        static object FromString(string s, Type type)
        {
            if (type == typeof(string)) return s;
            if (type.IsEnum) return Enum.Parse(type, s, true);
            if (type == typeof(double))
            {
                if (s == "Auto" || s == "NaN") return double.NaN;
                if (s == "Infinity") return double.PositiveInfinity;
                return double.Parse(s, inv);
            }
            if (type == typeof(bool)) return bool.Parse(s);
            if (type == typeof(char)) return s.Length > 0 ? s[0] : '\0';
            if (type.IsPrimitive || type == typeof(decimal)) return Convert.ChangeType(s, type, inv);
            if (type == typeof(Thickness))
            {
                var n = Numbers(s);
                return n.Length == 1 ? new Thickness(n[0]) : n.Length == 2 ? new Thickness(n[0], n[1], n[0], n[1]) : new Thickness(n[0], n[1], n[2], n[3]);
            }
            if (type == typeof(Color)) return ParseColor(s);
            if (typeof(Brush).IsAssignableFrom(type) && type.IsAssignableFrom(typeof(SolidColorBrush))) return new SolidColorBrush(ParseColor(s));
            if (type == typeof(GridLength))
            {
                if (s == "Auto") return GridLength.Auto;
                if (s.EndsWith("*")) return new GridLength(s == "*" ? 1 : double.Parse(s.TrimEnd('*'), inv), GridUnitType.Star);
                return new GridLength(double.Parse(s, inv));
            }
            if (type == typeof(TimeSpan)) return TimeSpan.Parse(s, inv);
            if (type == typeof(Duration))
            {
                if (s == "Automatic") return Duration.Automatic;
                if (s == "Forever") return Duration.Forever;
                return new Duration(TimeSpan.Parse(s, inv));
            }
            if (type == typeof(KeyTime)) return KeyTime.FromTimeSpan(s == "Uniform" || s == "Paced" ? TimeSpan.Zero : TimeSpan.Parse(s, inv));
            if (type == typeof(RepeatBehavior))
            {
                if (s == "Forever") return RepeatBehavior.Forever;
                // Only Forever and counts such as "3x" are read. A time such as "0:0:5" is still
                // "0:0:5" after TrimEnd('x'), so double.Parse throws FormatException here, whereas
                // Silverlight's RepeatBehavior accepts it as a repeat duration.
                return new RepeatBehavior { Count = double.Parse(s.TrimEnd('x'), inv) };
            }
            if (type == typeof(Uri)) return new Uri(s, UriKind.RelativeOrAbsolute);
            if (typeof(ImageSource).IsAssignableFrom(type)) return new BitmapImage(new Uri(s, UriKind.RelativeOrAbsolute));
            if (type == typeof(Size))
            {
                var n = Numbers(s);
                return new Size(n[0], n[1]);
            }
            if (type == typeof(Rect))
            {
                var n = Numbers(s);
                return new Rect(n[0], n[1], n[2], n[3]);
            }
            if (type == typeof(PropertyPath)) return new PropertyPath(s);
            if (type == typeof(Type)) return XamlReaderContext.ResolveTypeName(s, null);
            var converter = TypeDescriptor.GetConverter(type);
            if (converter != null && converter.CanConvertFrom(typeof(string))) return converter.ConvertFromString(null, inv, s);
            throw new XamlParseException("Cannot turn \"" + s + "\" into " + type.Name);
        }

        static double[] Numbers(string s)
        {
            return s.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(p => double.Parse(p, inv)).ToArray();
        }

        public static Color ParseColor(string s)
        {
            if (s.StartsWith("#"))
            {
                var hex = s.Substring(1);
                if (hex.Length == 3) hex = "FF" + string.Concat(hex.Select(c => new string(c, 2)));
                else if (hex.Length == 4) hex = string.Concat(hex.Select(c => new string(c, 2)));
                else if (hex.Length == 6) hex = "FF" + hex;
                uint v = uint.Parse(hex, NumberStyles.HexNumber, inv);
                return Color.FromArgb((byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v);
            }
            var named = Colors.Named(s);
            if (named == null) throw new XamlParseException("Unknown colour " + s);
            return named.Value;
        }
    }
}
