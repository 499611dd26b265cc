// Stand-in for Xamarin.Forms: Xamarin.Forms.Xaml (LoadFromXaml for embedded XAML, XamlCompilation) and PlatformConfiguration.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Xamarin.Forms;

namespace Xamarin.Forms.Xaml
{
    public enum XamlCompilationOptions { Skip = 1, Compile = 2 }

    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class | AttributeTargets.Module)]
    public sealed class XamlCompilationAttribute : Attribute
    {
        public XamlCompilationAttribute(XamlCompilationOptions xamlCompilationOptions)
        {
            XamlCompilationOptions = xamlCompilationOptions;
        }

        public XamlCompilationOptions XamlCompilationOptions { get; set; }
    }

    public static class Extensions
    {
        const string FormsNs = "http://xamarin.com/schemas/2014/forms";
        const string XNs = "http://schemas.microsoft.com/winfx/2009/xaml";

        public static TXaml LoadFromXaml<TXaml>(this TXaml view, Type callingType)
        {
            var assembly = callingType.Assembly;
            var resource = assembly.GetManifestResourceNames().First(n => n.EndsWith(callingType.Name + ".xaml", StringComparison.Ordinal));
            XDocument document;
            using (var stream = assembly.GetManifestResourceStream(resource))
                document = XDocument.Load(stream);
            var root = view as Element;
            root.NameScope = new Dictionary<string, object>();
            new Loader { Root = root, Assembly = assembly }.Fill(view, document.Root, new List<object>());
            return view;
        }

        sealed class Loader
        {
            public Element Root;
            public Assembly Assembly;

            public void Fill(object target, XElement element, List<object> ancestors)
            {
                ancestors = ancestors.Concat(new[] { target }).ToList();
                foreach (var attribute in element.Attributes().Where(a => !a.IsNamespaceDeclaration))
                {
                    if (attribute.Name.Namespace == XNs)
                    {
                        if (attribute.Name.LocalName == "Name")
                            Root.NameScope[attribute.Value] = target;
                        continue;
                    }
                    SetAttribute(target, attribute.Name.LocalName, attribute.Value, ancestors);
                }
                foreach (var child in element.Elements())
                {
                    var name = child.Name.LocalName;
                    var dot = name.IndexOf('.');
                    if (dot > 0)
                    {
                        foreach (var item in child.Elements())
                            Add(target, name.Substring(dot + 1), item, ancestors);
                    }
                    else
                    {
                        Add(target, target.GetType().GetCustomAttribute<ContentPropertyAttribute>()?.Name, child, ancestors);
                    }
                }
            }

            void Add(object target, string propertyName, XElement item, List<object> ancestors)
            {
                var value = Create(item, ancestors);
                var property = propertyName == null ? null : BindableObject.FindProperty(target.GetType(), propertyName);
                var current = property == null ? target : property.GetValue(target);
                if (property != null && property.PropertyType.IsInstanceOfType(value))
                    property.SetValue(target, value);
                else if (current is IDictionary dictionary)
                    dictionary.Add(item.Attribute(XName.Get("Key", XNs)).Value, value);
                else
                    ((IList)current).Add(value);
            }

            object Create(XElement element, List<object> ancestors)
            {
                var instance = Activator.CreateInstance(ResolveType(element.Name));
                Fill(instance, element, ancestors);
                return instance;
            }

            Type ResolveType(XName name)
            {
                var ns = name.NamespaceName;
                if (ns == FormsNs)
                    return typeof(Element).Assembly.GetType("Xamarin.Forms." + name.LocalName, true);
                var clr = ns.Substring("clr-namespace:".Length).Split(';')[0];
                return AppDomain.CurrentDomain.GetAssemblies().Prepend(Assembly).Select(a => a.GetType(clr + "." + name.LocalName)).First(t => t != null);
            }

            void SetAttribute(object target, string name, string text, List<object> ancestors)
            {
                var type = target.GetType();
                var dot = name.IndexOf('.');
                if (dot > 0)
                {
                    var owner = typeof(Element).Assembly.GetType("Xamarin.Forms." + name.Substring(0, dot), true);
                    var setter = owner.GetMethod("Set" + name.Substring(dot + 1), BindingFlags.Public | BindingFlags.Static);
                    setter.Invoke(null, new[] { target, Convert(text, setter.GetParameters()[1].ParameterType, name, type) });
                    return;
                }
                var eventInfo = type.GetEvent(name);
                if (eventInfo != null)
                {
                    var method = Root.GetType().GetMethod(text, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                    eventInfo.AddEventHandler(target, Delegate.CreateDelegate(eventInfo.EventHandlerType, Root, method));
                    return;
                }
                var property = BindableObject.FindProperty(type, name);
                if (text.StartsWith("{", StringComparison.Ordinal))
                {
                    var markup = text.Trim('{', '}').Trim();
                    var space = markup.IndexOf(' ');
                    var kind = space < 0 ? markup : markup.Substring(0, space);
                    var argument = space < 0 ? "" : markup.Substring(space + 1).Trim();
                    // Only StaticResource and Binding are understood here; x:Static,
                    // DynamicResource and other markup extensions that Xamarin.Forms accepts throw
                    // NotSupportedException.
                    if (kind == "StaticResource")
                    {
                        property.SetValue(target, FindResource(argument, ancestors));
                        return;
                    }
                    if (kind == "Binding")
                    {
                        var field = type.GetField(name + "Property", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);
                        // Only a path is read here: in "Binding Name, Mode=TwoWay" the whole
                        // "Name, Mode=TwoWay" becomes the path, while Xamarin.Forms parses Mode,
                        // Converter and the other settings.
                        var path = argument.StartsWith("Path=", StringComparison.Ordinal) ? argument.Substring(5) : argument;
                        ((BindableObject)target).SetBinding((BindableProperty)field.GetValue(null), new Binding(path));
                        return;
                    }
                    throw new NotSupportedException(text);
                }
                property.SetValue(target, Convert(text, property.PropertyType, name, type));
            }

            object FindResource(string key, List<object> ancestors)
            {
                foreach (var ancestor in Enumerable.Reverse(ancestors))
                    if (ancestor is VisualElement element && element.Resources.TryGetValue(key, out var value))
                        return value;
                return Application.Current.Resources[key];
            }

            static object Convert(string text, Type type, string name, Type owner)
            {
                if (type == typeof(string))
                    return text;
                if (type.IsEnum)
                    return Enum.Parse(type, text, true);
                if (name == "FontSize" && Enum.TryParse<NamedSize>(text, out var size) && !char.IsDigit(text[0]))
                    return Device.GetNamedSize(size, owner);
                // A color name is looked up as a public field of this stub's Color, which defines
                // only eight of them, so a name such as Blue, which Xamarin.Forms knows, fails
                // here.
                if (type == typeof(Color))
                    return text.StartsWith("#", StringComparison.Ordinal) ? Color.FromHex(text) : typeof(Color).GetField(text).GetValue(null);
                if (type == typeof(Thickness))
                {
                    var v = text.Split(',').Select(p => double.Parse(p, CultureInfo.InvariantCulture)).ToArray();
                    return v.Length == 1 ? new Thickness(v[0]) : v.Length == 2 ? new Thickness(v[0], v[1]) : new Thickness(v[0], v[1], v[2], v[3]);
                }
                if (type == typeof(GridLength))
                {
                    if (text == "Auto")
                        return GridLength.Auto;
                    if (text.EndsWith("*", StringComparison.Ordinal))
                        return new GridLength(text.Length == 1 ? 1 : double.Parse(text.TrimEnd('*'), CultureInfo.InvariantCulture), GridUnitType.Star);
                    return new GridLength(double.Parse(text, CultureInfo.InvariantCulture));
                }
                var member = type.GetField(text, BindingFlags.Public | BindingFlags.Static)?.GetValue(null) ?? type.GetProperty(text, BindingFlags.Public | BindingFlags.Static)?.GetValue(null);
                if (member != null)
                    return member;
                return System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
            }
        }
    }
}

namespace Xamarin.Forms.PlatformConfiguration
{
    public sealed class iOS
    {
    }
}

namespace Xamarin.Forms.PlatformConfiguration.iOSSpecific
{
    public enum LargeTitleDisplayMode { Automatic, Always, Never }
}
