// Stand-in for the XAML loader of Microsoft.Maui.Controls.Xaml (not served for plain net10.0): builds a page's element
// tree from its XAML at run time (InitializeComponent, written by the XamlGenerator stand-in, calls LoadFromXaml), with
// markup extensions, attached properties, events wired to the page's methods, and the value conversions XAML needs.
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Xml.Linq;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui.Controls.Xaml
{
    public static class Extensions
    {
        public static TXaml LoadFromXaml<TXaml>(this TXaml view, string xaml)
        {
            var root = XDocument.Parse(xaml).Root;
            new XamlLoader(view).Fill(view, root);
            return view;
        }
    }

    sealed class XamlLoader
    {
        const string X = "http://schemas.microsoft.com/winfx/2009/xaml";
        static readonly Dictionary<string, string[]> Namespaces = new()
        {
            ["http://schemas.microsoft.com/dotnet/2021/maui"] = new[] { "Microsoft.Maui.Controls", "Microsoft.Maui.Controls.Shapes", "Microsoft.Maui.Graphics" },
            ["http://schemas.microsoft.com/dotnet/2022/maui/toolkit"] = new[] { "CommunityToolkit.Maui.Views" },
        };
        /// <summary>
        /// Only these five x: type names are known here, so any other x: type gives a
        /// KeyNotFoundException, unlike MAUI, which also serves types such as x:Array and x:Type.
        /// </summary>
        static readonly Dictionary<string, Type> XTypes = new()
        {
            ["String"] = typeof(string), ["Double"] = typeof(double), ["Int32"] = typeof(int), ["Boolean"] = typeof(bool), ["Object"] = typeof(object)
        };

        readonly object root;
        public XamlLoader(object root) => this.root = root;

        static Type ResolveType(XNamespace ns, string name)
        {
            if (ns == X) return XTypes[name];
            // The assembly= part of a clr-namespace is dropped, and every loaded assembly is
            // searched for the type instead of the named one.
            var candidates = Namespaces.TryGetValue(ns.NamespaceName, out var known) ? known
                : ns.NamespaceName.StartsWith("clr-namespace:") ? new[] { ns.NamespaceName[14..].Split(';')[0] }
                : Array.Empty<string>();
            foreach (var candidate in candidates)
                foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies().Append(typeof(Color).Assembly).Distinct())
                {
                    var type = assembly.GetType(candidate + "." + name) ?? assembly.GetType(candidate + "." + name + "`1");
                    if (type != null) return type;
                }
            throw new InvalidOperationException($"XAML: no type {name} in {ns}");
        }

        static Type ResolveTypeName(string prefixedName, XElement scope)
        {
            var parts = prefixedName.Split(':');
            return parts.Length == 1 ? ResolveType(scope.GetDefaultNamespace(), parts[0]) : ResolveType(scope.GetNamespaceOfPrefix(parts[0]), parts[1]);
        }

        object Create(XElement element)
        {
            var type = ResolveType(element.Name.Namespace, element.Name.LocalName);
            if (type == typeof(DataTemplate) && element.HasElements)
            {
                var content = element.Elements().Single();
                return new DataTemplate(() => Create(content));
            }
            if (type.IsGenericTypeDefinition && type.Name == "OnPlatform`1")
                return OnPlatform(element);
            if (!element.HasElements && !string.IsNullOrWhiteSpace(element.Value))
                return ValueConverter.FromString(element.Value.Trim(), type);
            var created = Activator.CreateInstance(type, true);
            Fill(created, element);
            return created;
        }

        // the value of the phone's platform (Android, which the app was built for, unless the device says otherwise)
        static object OnPlatform(XElement element)
        {
            var type = ResolveTypeName((string)element.Attribute(XName.Get("TypeArguments", X)), element);
            string platform;
            try { platform = DeviceInfo.Platform.ToString(); } catch (NotImplementedException) { platform = "Android"; }
            var on = element.Elements().FirstOrDefault(e => ((string)e.Attribute("Platform")).Split(',').Any(p => p.Trim() == platform));
            // With no matching On element this gives the type's default, null or zero, and ignores
            // any Default the element sets, unlike MAUI's OnPlatform, which falls back to its
            // Default value.
            return on == null ? ValueConverter.Convert(null, type) : ValueConverter.FromString((string)on.Attribute("Value"), type);
        }

        public void Fill(object target, XElement element)
        {
            foreach (var attribute in element.Attributes().Where(a => !a.IsNamespaceDeclaration))
            {
                if (attribute.Name.Namespace == X)
                {
                    if (attribute.Name.LocalName == "Name" && root is Element scope)
                    {
                        (scope.NameScope ??= new()).TryAdd(attribute.Value, target);
                        if (target is Element named) named.StyleId ??= attribute.Value;
                    }
                    continue;
                }
                SetMember(target, attribute.Name, attribute.Value, element);
            }
            foreach (var child in element.Elements())
            {
                if (child.Name.LocalName.Contains('.'))
                {
                    var property = Property(target.GetType(), child.Name.LocalName.Split('.')[1]);
                    var values = child.Elements().Select(Create).ToList();
                    var current = property.GetValue(target);
                    if (values.Count == 1 && property.CanWrite && (values[0] == null || property.PropertyType.IsInstanceOfType(values[0]) || current is not IEnumerable || current is string))
                        property.SetValue(target, ValueConverter.Convert(values[0], property.PropertyType));
                    else
                        foreach (var (value, xml) in values.Zip(child.Elements())) AddTo(current, value, xml);
                }
                else if (target is IDictionary || target is IList && target is not Layout)
                    AddTo(target, Create(child), child);
                else
                {
                    var name = target.GetType().GetCustomAttribute<ContentPropertyAttribute>(true)?.Name
                        ?? throw new InvalidOperationException($"XAML: {target.GetType().Name} has no content property");
                    var property = Property(target.GetType(), name);
                    var value = Create(child);
                    var current = property.GetValue(target);
                    if (current is IList && current is not string) AddTo(current, value, child);
                    else property.SetValue(target, ValueConverter.Convert(value, property.PropertyType));
                }
            }
        }

        static void AddTo(object collection, object value, XElement xml)
        {
            if (collection is IDictionary dictionary) dictionary[(string)xml.Attribute(XName.Get("Key", X))] = value;
            else ((IList)collection).Add(value);
        }

        static PropertyInfo Property(Type type, string name)
            => type.GetProperties(BindingFlags.Public | BindingFlags.Instance).FirstOrDefault(p => p.Name == name)
               ?? throw new InvalidOperationException($"XAML: {type.Name} has no property {name}");

        void SetMember(object target, XName name, string value, XElement element)
        {
            var local = name.LocalName;
            if (local.Contains('.'))
            {
                var parts = local.Split('.');
                var owner = ResolveType(name.Namespace == XNamespace.None ? element.GetDefaultNamespace() : name.Namespace, parts[0]);
                var attached = (BindableProperty)owner.GetField(parts[1] + "Property", BindingFlags.Public | BindingFlags.Static)?.GetValue(null)
                    ?? throw new InvalidOperationException($"XAML: {owner.Name} has no attached property {parts[1]}");
                var bindable = (BindableObject)target;
                if (IsMarkup(value) && Markup(value, element) is Binding binding) bindable.SetBinding(attached, binding);
                else bindable.SetValue(attached, ValueConverter.FromString(value, attached.ReturnType));
                return;
            }
            var type = target.GetType();
            var handler = type.GetEvent(local);
            if (handler != null)
            {
                var method = root.GetType().GetMethod(value, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    ?? throw new InvalidOperationException($"XAML: {root.GetType().Name} has no method {value}");
                handler.AddEventHandler(target, Delegate.CreateDelegate(handler.EventHandlerType, root, method));
                return;
            }
            var property = Property(type, local);
            if (!IsMarkup(value)) { property.SetValue(target, ValueConverter.FromString(value, property.PropertyType)); return; }
            var result = Markup(value, element);
            if (result is Binding b) ((BindableObject)target).SetBinding(local, b);
            else property.SetValue(target, ValueConverter.Convert(result, property.PropertyType));
        }

        static bool IsMarkup(string value) => value.StartsWith('{') && !value.StartsWith("{}");

        // {Binding Path, Mode=TwoWay, StringFormat='...'}, {StaticResource Key}, {DataTemplate ns:Type}, {x:Null}
        object Markup(string text, XElement element)
        {
            var inner = text.Trim()[1..^1].Trim();
            var space = inner.IndexOf(' ');
            var extension = space < 0 ? inner : inner[..space];
            var positional = new List<string>();
            var named = new Dictionary<string, string>();
            foreach (var part in SplitArguments(space < 0 ? "" : inner[(space + 1)..]))
            {
                var equals = part.IndexOf('=');
                var quote = part.IndexOfAny(new[] { '\'', '{' });
                if (equals > 0 && (quote < 0 || equals < quote)) named[part[..equals].Trim()] = Unquote(part[(equals + 1)..]);
                else positional.Add(Unquote(part));
            }
            switch (extension)
            {
                case "Binding":
                    // Only the path, Mode and StringFormat are read, so arguments such as
                    // Converter or Source are dropped here, unlike MAUI's Binding extension, which
                    // applies them.
                    return new Binding(positional.FirstOrDefault() ?? named.GetValueOrDefault("Path"),
                        named.TryGetValue("Mode", out var mode) ? Enum.Parse<BindingMode>(mode) : BindingMode.Default,
                        stringFormat: named.GetValueOrDefault("StringFormat"));
                case "StaticResource":
                    var key = positional.FirstOrDefault() ?? named["Key"];
                    if (root is Application app && app.Resources.TryGetValue(key, out var own)) return own;
                    return Application.Current?.Resources.TryGetValue(key, out var found) == true ? found
                        : throw new InvalidOperationException($"XAML: no resource {key}");
                case "DataTemplate":
                    return new DataTemplate(ResolveTypeName(positional[0], element));
                case "x:Null":
                    return null;
                // Any extension outside these four throws here, unlike MAUI, which also handles
                // extensions such as DynamicResource and x:Static.
                default:
                    throw new InvalidOperationException($"XAML: unknown markup extension {extension}");
            }
        }

        static IEnumerable<string> SplitArguments(string text)
        {
            int depth = 0, start = 0;
            var quoted = false;
            for (var i = 0; i < text.Length; i++)
            {
                var c = text[i];
                if (c == '\'') quoted = !quoted;
                else if (!quoted && c == '{') depth++;
                else if (!quoted && c == '}') depth--;
                else if (!quoted && depth == 0 && c == ',') { yield return text[start..i].Trim(); start = i + 1; }
            }
            if (text[start..].Trim().Length > 0) yield return text[start..].Trim();
        }

        static string Unquote(string value)
        {
            value = value.Trim();
            return value.Length >= 2 && value[0] == '\'' && value[^1] == '\'' ? value[1..^1] : value;
        }
    }

    // The conversions from XAML text, and between a bound value and its target's type.
    public static class ValueConverter
    {
        /// <summary>
        /// These sizes are fixed numbers, whereas MAUI asks the running platform for the size of
        /// each named font size.
        /// </summary>
        static readonly Dictionary<string, double> NamedSizes = new(StringComparer.OrdinalIgnoreCase)
        {
            ["Default"] = 14, ["Micro"] = 10, ["Small"] = 14, ["Medium"] = 16, ["Large"] = 22, ["Body"] = 16,
            ["Header"] = 24, ["Title"] = 24, ["Subtitle"] = 22, ["Caption"] = 12
        };

        public static object Convert(object value, Type type)
        {
            var target = Nullable.GetUnderlyingType(type) ?? type;
            if (value == null) return type.IsValueType && target == type ? Activator.CreateInstance(type) : null;
            if (type.IsInstanceOfType(value)) return value;
            if (value is string text) return FromString(text, target);
            if (target == typeof(string)) return System.Convert.ToString(value, CultureInfo.CurrentCulture);
            var implicitOperator = target.GetMethods(BindingFlags.Public | BindingFlags.Static)
                .Concat(value.GetType().GetMethods(BindingFlags.Public | BindingFlags.Static))
                .FirstOrDefault(m => m.Name == "op_Implicit" && m.ReturnType == target && m.GetParameters()[0].ParameterType.IsInstanceOfType(value));
            if (implicitOperator != null) return implicitOperator.Invoke(null, new[] { value });
            if (value is IConvertible && (target.IsPrimitive || target == typeof(decimal)))
                return System.Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
            return value;
        }

        public static object FromString(string text, Type type)
        {
            var target = Nullable.GetUnderlyingType(type) ?? type;
            var invariant = CultureInfo.InvariantCulture;
            if (target == typeof(string) || target == typeof(object)) return text;
            if (target.IsEnum)
                return Enum.ToObject(target, text.Split(',').Aggregate(0L, (all, part) => all | System.Convert.ToInt64(Enum.Parse(target, part.Trim(), true))));
            if (target == typeof(double))
                return NamedSizes.TryGetValue(text, out var size) ? size : double.Parse(text, invariant);
            if (target == typeof(bool) || target == typeof(int) || target == typeof(float) || target == typeof(long))
                return System.Convert.ChangeType(text, target, invariant);
            if (target == typeof(Color)) return Color.Parse(text);
            if (target == typeof(Brush)) return new SolidColorBrush(Color.Parse(text));
            if (target == typeof(Thickness)) return Microsoft.Maui.Converters.ThicknessTypeConverter.Parse(text);
            if (target == typeof(GridLength)) return GridLengthOf(text);
            if (target == typeof(RowDefinitionCollection))
                return new RowDefinitionCollection(text.Split(',').Select(p => new RowDefinition(GridLengthOf(p))).ToArray());
            if (target == typeof(ColumnDefinitionCollection))
                return new ColumnDefinitionCollection(text.Split(',').Select(p => new ColumnDefinition(GridLengthOf(p))).ToArray());
            if (target == typeof(ImageSource)) return (ImageSource)text;
            if (target == typeof(WebViewSource)) return (WebViewSource)text;
            if (target == typeof(Uri)) return new Uri(text);
            if (target == typeof(Shape))
            {
                var parts = text.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                // Any shape name other than RoundRectangle becomes a plain Rectangle here, unlike
                // MAUI's shape converter, which also builds shapes such as Ellipse.
                return parts[0] == "RoundRectangle" ? new RoundRectangle { CornerRadius = parts.Length > 1 ? double.Parse(parts[1], invariant) : 0 } : new Rectangle();
            }
            if (target == typeof(Button.ButtonContentLayout))
            {
                var parts = text.Split(',');
                return new Button.ButtonContentLayout(parts[0].Trim(), parts.Length > 1 ? double.Parse(parts[1], invariant) : 0);
            }
            var named = (object)target.GetProperty(text, BindingFlags.Public | BindingFlags.Static) ?? target.GetField(text, BindingFlags.Public | BindingFlags.Static);
            return named switch
            {
                PropertyInfo p => p.GetValue(null),
                FieldInfo f => f.GetValue(null),
                _ => throw new InvalidOperationException($"XAML: can't convert \"{text}\" to {target.Name}")
            };
        }

        static GridLength GridLengthOf(string text)
        {
            text = text.Trim();
            if (text.Equals("Auto", StringComparison.OrdinalIgnoreCase)) return GridLength.Auto;
            if (text.EndsWith('*')) return new GridLength(text == "*" ? 1 : double.Parse(text[..^1], CultureInfo.InvariantCulture), GridUnitType.Star);
            return new GridLength(double.Parse(text, CultureInfo.InvariantCulture));
        }
    }
}

namespace Microsoft.Maui.Converters
{
    public static class ThicknessTypeConverter
    {
        // "uniform", "horizontal,vertical" or "left,top,right,bottom"
        public static Thickness Parse(string text)
        {
            var n = text.Split(',').Select(p => double.Parse(p, CultureInfo.InvariantCulture)).ToArray();
            return n.Length == 1 ? new Thickness(n[0]) : n.Length == 2 ? new Thickness(n[0], n[1]) : new Thickness(n[0], n[1], n[2], n[3]);
        }
    }
}
