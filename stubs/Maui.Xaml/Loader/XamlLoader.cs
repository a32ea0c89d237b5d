// Stand-in for MAUI's XAML loader: builds the element tree from the XAML text, sets the properties it knows,
// resolves {StaticResource} and {DataTemplate type}, sets a name scope on the root, registers x:Name in it and hooks event handlers by name.
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Xml.Linq;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui.Controls.Xaml
{
    // The XAML text of a file, kept by the build step under its path in the project.
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class XamlResourceAttribute : Attribute
    {
        public XamlResourceAttribute(string path, string xaml)
        {
            Path = path;
            Xaml = xaml;
        }

        public string Path { get; }
        public string Xaml { get; }
    }

    public static class XamlLoader
    {
        public static void Load(object root, string path)
        {
            if (root is Element element)
                NameScope.SetNameScope(element, new NameScope());
            new Builder(root).Fill(root, Parse(root.GetType().Assembly, path));
        }

        internal static XElement Parse(Assembly assembly, string path)
        {
            var resource = assembly.GetCustomAttributes<XamlResourceAttribute>().FirstOrDefault(r => r.Path == path)
                ?? throw new FileNotFoundException("no XAML " + path);
            return XDocument.Parse(resource.Xaml).Root;
        }

        sealed class Builder
        {
            const string X = "http://schemas.microsoft.com/winfx/2009/xaml";
            const string Maui = "http://schemas.microsoft.com/dotnet/2021/maui";
            const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

            readonly object root;
            readonly List<object> ancestors = new();

            public Builder(object root) { this.root = root; }

            public void Fill(object target, XElement xml)
            {
                foreach (var attribute in xml.Attributes().Where(a => !a.IsNamespaceDeclaration))
                    Apply(target, attribute);
                ancestors.Add(target);
                foreach (var child in xml.Elements())
                {
                    if (child.Name.LocalName.Contains('.'))
                        PropertyElement(target, child);
                    else
                        AddContent(target, child);
                }
                ancestors.RemoveAt(ancestors.Count - 1);
            }

            object Create(XElement xml)
            {
                var type = ResolveType(xml, xml.Name);
                if (type == typeof(Style))
                {
                    var style = new Style(ResolveType(xml, xml.Attribute("TargetType").Value));
                    foreach (var setter in xml.Elements())
                    {
                        var name = (string)setter.Attribute("Property");
                        var property = style.TargetType.GetProperty(name);
                        var value = (string)setter.Attribute("Value");
                        // Each setter gets a new BindableProperty made from the name alone, not
                        // the property registered on the target type as in MAUI.
                        style.Setters.Add(new Setter { Property = new BindableProperty(name), Value = property == null ? value : Convert(value, property.PropertyType) });
                    }
                    return style;
                }
                var created = Activator.CreateInstance(type);
                if (created is ResourceDictionary dictionary && xml.Attribute("Source") is { } source)
                    Fill(dictionary, Parse(root.GetType().Assembly, source.Value));
                Fill(created, xml);
                return created;
            }

            void Apply(object target, XAttribute attribute)
            {
                var name = attribute.Name;
                if (name.NamespaceName == X)
                {
                    if (name.LocalName == "Name")
                        ((INameScope)root).RegisterName(attribute.Value, target);
                    return;
                }
                if (name.LocalName == "Source" && target is ResourceDictionary)
                    return;
                var type = target.GetType();
                if (name.LocalName.Contains('.'))
                {
                    var parts = name.LocalName.Split('.');
                    var setter = ResolveType(attribute.Parent, parts[0])?.GetMethod("Set" + parts[1], BindingFlags.Static | BindingFlags.Public);
                    if (setter != null)
                        setter.Invoke(null, new[] { target, Convert(attribute.Value, setter.GetParameters()[1].ParameterType) });
                    else if (target is Element element)
                        element.SetAttached(name.LocalName, attribute.Value);
                    return;
                }
                if (type.GetEvent(name.LocalName) is { } evt)
                {
                    var handler = root.GetType().GetMethod(attribute.Value, Members);
                    evt.AddEventHandler(target, Delegate.CreateDelegate(evt.EventHandlerType, root, handler));
                    return;
                }
                var property = type.GetProperty(name.LocalName);
                // An attribute that names no property is skipped silently here, whereas MAUI's
                // XAML loader reports it as a parse error.
                if (property == null)
                    return;
                var value = attribute.Value;
                if (value.StartsWith("{StaticResource "))
                    property.SetValue(target, FindResource(value.Substring(16).TrimEnd('}').Trim()));
                else if (value.StartsWith("{DataTemplate "))
                    property.SetValue(target, new DataTemplate(ResolveType(attribute.Parent, value.Substring(14).TrimEnd('}').Trim())));
                else if (value.StartsWith("{"))
                    return; // Bindings and other markup extensions are not known here.
                else if (property.GetValue(target) is IList list && property.PropertyType.IsGenericType)
                {
                    var itemType = property.PropertyType.GetGenericArguments()[0];
                    foreach (var length in value.Split(','))
                    {
                        var definition = Activator.CreateInstance(itemType);
                        itemType.GetProperties()[0].SetValue(definition, Convert(length.Trim(), typeof(GridLength)));
                        list.Add(definition);
                    }
                }
                else if (property.CanWrite)
                    property.SetValue(target, Convert(value, property.PropertyType));
            }

            void PropertyElement(object target, XElement xml)
            {
                var property = target.GetType().GetProperty(xml.Name.LocalName.Split('.')[1]);
                var children = xml.Elements().ToList();
                if (property == null)
                {
                    if (target is Element element && children.Count == 1)
                        element.SetAttached(xml.Name.LocalName, Create(children[0]));
                    return;
                }
                ancestors.Add(target);
                var current = property.GetValue(target);
                if (current is ResourceDictionary dictionary && !(children.Count == 1 && children[0].Name.LocalName == nameof(ResourceDictionary) && children[0].Attribute(XName.Get("Key", X)) == null))
                {
                    foreach (var child in children)
                        AddContent(dictionary, child);
                }
                else if (current is IList list && !(current is ResourceDictionary))
                {
                    foreach (var child in children)
                        list.Add(Create(child));
                }
                else if (children.Count == 1)
                    property.SetValue(target, Create(children[0]));
                ancestors.RemoveAt(ancestors.Count - 1);
            }

            void AddContent(object target, XElement xml)
            {
                if (target is ResourceDictionary dictionary)
                {
                    var value = Create(xml);
                    var key = (string)xml.Attribute(XName.Get("Key", X)) ?? (value as Style)?.TargetType.FullName;
                    dictionary[key] = value;
                    return;
                }
                var type = target.GetType();
                if ((type.GetProperty("Children") ?? type.GetProperty("Items"))?.GetValue(target) is IList list)
                    list.Add(Create(xml));
                else
                    type.GetProperty("Content")?.SetValue(target, Create(xml));
            }

            object FindResource(string key)
            {
                for (var i = ancestors.Count - 1; i >= 0; i--)
                {
                    var resources = ancestors[i] as ResourceDictionary ?? (ancestors[i] as VisualElement)?.Resources ?? (ancestors[i] as Application)?.Resources;
                    if (resources != null && resources.TryFind(key, out var found))
                        return found;
                }
                if (Application.Current?.Resources.TryFind(key, out var value) == true)
                    return value;
                // This stub throws KeyNotFoundException for a missing key, whereas MAUI raises a
                // XamlParseException with this message.
                throw new KeyNotFoundException($"StaticResource not found for key {key}");
            }

            Type ResolveType(XElement scope, XName name)
            {
                if (name.NamespaceName == Maui)
                    return typeof(Element).Assembly.GetType("Microsoft.Maui.Controls." + name.LocalName);
                var clr = name.NamespaceName.Substring(name.NamespaceName.IndexOf(':') + 1).Split(';')[0] + "." + name.LocalName;
                return root.GetType().Assembly.GetType(clr)
                    ?? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(clr)).FirstOrDefault(t => t != null);
            }

            // A name such as "Label" or "user:HomePage", seen from the element that holds it.
            Type ResolveType(XElement scope, string prefixed)
            {
                var parts = prefixed.Split(':');
                var ns = parts.Length == 2 ? scope.GetNamespaceOfPrefix(parts[0]) : scope.GetDefaultNamespace();
                return ResolveType(scope, ns + parts[^1]);
            }

            /// <summary>
            /// Named font sizes are fixed numbers here, whereas MAUI asks the platform for them.
            /// </summary>
            static readonly Dictionary<string, double> NamedSizes = new() { ["Micro"] = 10, ["Small"] = 12, ["Default"] = 14, ["Medium"] = 16, ["Large"] = 20, ["Title"] = 24 };

            static object Convert(string value, Type type)
            {
                type = Nullable.GetUnderlyingType(type) ?? type;
                if (type == typeof(string) || type == typeof(object))
                    return value;
                if (type.IsEnum)
                    return Enum.Parse(type, value, true);
                if (type == typeof(double) && NamedSizes.TryGetValue(value, out var size))
                    return size;
                // A color name that Colors does not define gives null here, whereas MAUI's color
                // converter throws.
                if (type == typeof(Color))
                    return value.StartsWith("#")
                        ? Color.FromArgb(value)
                        : typeof(Colors).GetField(value, BindingFlags.Static | BindingFlags.Public | BindingFlags.IgnoreCase)?.GetValue(null);
                if (type == typeof(Thickness))
                {
                    var n = value.Split(',').Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray();
                    return n.Length == 1 ? new Thickness(n[0]) : n.Length == 2 ? new Thickness(n[0], n[1]) : new Thickness(n[0], n[1], n[2], n[3]);
                }
                if (type == typeof(LayoutOptions))
                    return typeof(LayoutOptions).GetField(value).GetValue(null);
                if (type == typeof(GridLength))
                {
                    if (value == "Auto")
                        return GridLength.Auto;
                    if (value.EndsWith("*"))
                        return new GridLength(value == "*" ? 1 : double.Parse(value.TrimEnd('*'), CultureInfo.InvariantCulture), GridUnitType.Star);
                    return new GridLength(double.Parse(value, CultureInfo.InvariantCulture));
                }
                return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            }
        }
    }
}
