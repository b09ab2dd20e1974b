// Stand-in for Microsoft.Maui.Controls (not served for plain net10.0): bindable objects, bindings, the element tree,
// commands, resources and templates, as far as the app's files and XAML use them.
using System.Collections;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Microsoft.Maui.Controls.Xaml;

namespace Microsoft.Maui.Controls
{
    /// <summary>
    /// Only three binding modes exist in this stub, unlike MAUI, which also has OneWayToSource and
    /// OneTime.
    /// </summary>
    public enum BindingMode { Default, TwoWay, OneWay }

    public sealed class BindableProperty
    {
        public string PropertyName { get; }
        public Type ReturnType { get; }
        public Type DeclaringType { get; }
        public object DefaultValue { get; }
        public BindingMode DefaultBindingMode { get; }
        internal bool Attached { get; }
        // where the value lives: a CLR property of the same name, or (attached) the object's value store
        internal string Key => Attached ? DeclaringType.Name + "." + PropertyName : PropertyName;

        BindableProperty(string name, Type returnType, Type declaringType, object defaultValue, BindingMode mode, bool attached)
        {
            PropertyName = name; ReturnType = returnType; DeclaringType = declaringType;
            DefaultValue = defaultValue ?? (returnType.IsValueType ? Activator.CreateInstance(returnType) : null);
            DefaultBindingMode = mode == BindingMode.Default ? BindingMode.OneWay : mode; Attached = attached;
        }

        public static BindableProperty Create(string propertyName, Type returnType, Type declaringType, object defaultValue = null, BindingMode defaultBindingMode = BindingMode.OneWay)
            => new(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, false);

        public static BindableProperty CreateAttached(string propertyName, Type returnType, Type declaringType, object defaultValue = null, BindingMode defaultBindingMode = BindingMode.OneWay)
            => new(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, true);
    }

    public class BindableObject : INotifyPropertyChanged
    {
        readonly Dictionary<string, object> values = new();
        readonly List<BindingExpression> bindings = new();
        object bindingContext;
        bool contextSet;

        public event PropertyChangedEventHandler PropertyChanged;

        public object BindingContext
        {
            get => bindingContext;
            set { contextSet = true; ApplyContext(value); }
        }

        internal void InheritContext(object context)
        {
            if (!contextSet) ApplyContext(context);
        }

        void ApplyContext(object context)
        {
            if (ReferenceEquals(context, bindingContext)) return;
            bindingContext = context;
            foreach (var binding in bindings.ToList()) binding.Apply();
            foreach (var child in ContextChildren.ToList()) child.InheritContext(context);
        }

        internal virtual IEnumerable<BindableObject> ContextChildren => Enumerable.Empty<BindableObject>();

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        // Stand-in shorthand for CLR properties backed by the value store.
        protected T Get<T>(T defaultValue = default, [CallerMemberName] string name = null)
            => values.TryGetValue(name, out var value) ? (T)value : defaultValue;

        protected bool Set<T>(T value, [CallerMemberName] string name = null)
        {
            if (values.TryGetValue(name, out var old) && Equals(old, value)) return false;
            values[name] = value;
            OnPropertyChanged(name);
            return true;
        }

        PropertyInfo ClrProperty(BindableProperty property)
            => property.Attached ? null : GetType().GetProperty(property.PropertyName, BindingFlags.Public | BindingFlags.Instance);

        /// <summary>
        /// In MAUI a CLR property is a wrapper over GetValue and SetValue. In this stub it is the
        /// other way round: for a property that is not attached, a public instance property of the
        /// same name is read or written by reflection. The value store and DefaultValue are used
        /// only when no such property exists, which is always the case for attached properties.
        /// </summary>
        public object GetValue(BindableProperty property)
        {
            var clr = ClrProperty(property);
            if (clr != null) return clr.GetValue(this);
            return values.TryGetValue(property.Key, out var value) ? value : property.DefaultValue;
        }

        public void SetValue(BindableProperty property, object value)
        {
            var clr = ClrProperty(property);
            if (clr != null) clr.SetValue(this, ValueConverter.Convert(value, clr.PropertyType));
            else SetNamedValue(property.Key, ValueConverter.Convert(value, property.ReturnType));
        }

        // Sets a CLR property by name, or else a value in the store (attached properties, unknown names).
        internal void SetNamedValue(string name, object value)
        {
            var clr = name.Contains('.') ? null : GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
            if (clr != null && clr.CanWrite) clr.SetValue(this, ValueConverter.Convert(value, clr.PropertyType));
            else Set(value, name);
        }

        internal object GetNamedValue(string name)
        {
            var clr = name.Contains('.') ? null : GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
            return clr != null ? clr.GetValue(this) : values.GetValueOrDefault(name);
        }

        public void SetBinding(BindableProperty targetProperty, BindingBase binding)
            => SetBinding(targetProperty.Key, binding, targetProperty.DefaultBindingMode);

        internal void SetBinding(string targetName, BindingBase binding, BindingMode defaultMode = BindingMode.OneWay)
        {
            bindings.RemoveAll(b => { if (b.TargetName != targetName) return false; b.Detach(); return true; });
            var expression = new BindingExpression(this, targetName, (Binding)binding, defaultMode);
            bindings.Add(expression);
            expression.Apply();
        }
    }

    public static class BindableObjectExtensions
    {
        public static void SetBinding(this BindableObject self, BindableProperty targetProperty, string path, BindingMode mode = BindingMode.Default)
            => self.SetBinding(targetProperty, new Binding(path, mode));
    }

    public abstract class BindingBase
    {
        public BindingMode Mode { get; set; }
        public string StringFormat { get; set; }
    }

    public sealed class Binding : BindingBase
    {
        public string Path { get; set; }
        public object Source { get; set; }
        public Binding(string path, BindingMode mode = BindingMode.Default, string stringFormat = null, object source = null)
        {
            Path = path; Mode = mode; StringFormat = stringFormat; Source = source;
        }
    }

    // Keeps one target property in step with a path on the source (the binding context unless a Source is given).
    sealed class BindingExpression
    {
        static readonly HashSet<string> TwoWayByDefault = new() { "Text", "IsChecked", "IsToggled", "SelectedIndex", "SelectedItem", "IsRefreshing" };
        readonly BindableObject target;
        readonly Binding binding;
        readonly BindingMode mode;
        INotifyPropertyChanged observed;
        bool updating;
        internal string TargetName { get; }

        public BindingExpression(BindableObject target, string targetName, Binding binding, BindingMode defaultMode)
        {
            this.target = target; TargetName = targetName; this.binding = binding;
            // When the binding's mode is Default, this stub picks two-way from a fixed list of
            // target names on input views, check boxes, switches, pickers and refresh views. MAUI
            // instead takes each property's own DefaultBindingMode. In every other case the target
            // property's default mode applies here.
            mode = binding.Mode != BindingMode.Default ? binding.Mode
                : TwoWayByDefault.Contains(targetName) && target is InputView or CheckBox or Switch or Picker or RefreshView ? BindingMode.TwoWay
                : defaultMode;
            if (mode == BindingMode.TwoWay) target.PropertyChanged += OnTargetChanged;
        }

        object Source => binding.Source ?? target.BindingContext;
        string[] Segments => string.IsNullOrEmpty(binding.Path) || binding.Path == "." ? Array.Empty<string>() : binding.Path.Split('.');

        public void Apply()
        {
            Detach();
            observed = Source as INotifyPropertyChanged;
            if (observed != null) observed.PropertyChanged += OnSourceChanged;
            UpdateTarget();
        }

        public void Detach()
        {
            if (observed != null) observed.PropertyChanged -= OnSourceChanged;
            observed = null;
        }

        void OnSourceChanged(object sender, PropertyChangedEventArgs e)
        {
            var segments = Segments;
            if (string.IsNullOrEmpty(e.PropertyName) || segments.Length == 0 || segments[0] == e.PropertyName) UpdateTarget();
        }

        void UpdateTarget()
        {
            if (updating) return;
            object value = Source;
            foreach (var segment in Segments)
                value = value == null ? null : value is BindableObject b ? b.GetNamedValue(segment) : value.GetType().GetProperty(segment)?.GetValue(value);
            if (binding.StringFormat != null && value != null) value = string.Format(CultureInfo.CurrentCulture, binding.StringFormat, value);
            updating = true;
            try { target.SetNamedValue(TargetName, value); }
            finally { updating = false; }
        }

        void OnTargetChanged(object sender, PropertyChangedEventArgs e)
        {
            if (updating || e.PropertyName != TargetName || Segments.Length == 0) return;
            object owner = Source;
            var segments = Segments;
            for (var i = 0; i < segments.Length - 1 && owner != null; i++) owner = owner.GetType().GetProperty(segments[i])?.GetValue(owner);
            var property = owner?.GetType().GetProperty(segments[^1]);
            if (property == null || !property.CanWrite) return;
            updating = true;
            try { property.SetValue(owner, ValueConverter.Convert(target.GetNamedValue(TargetName), property.PropertyType)); }
            finally { updating = false; }
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public string Name { get; }
        public ContentPropertyAttribute(string name) => Name = name;
    }

    public class Element : BindableObject
    {
        Element parent;
        internal Dictionary<string, object> NameScope;

        public Guid Id { get; } = Guid.NewGuid();
        public string StyleId { get; set; }

        public Element Parent
        {
            get => parent;
            set { parent = value; if (value != null) InheritContext(value.BindingContext); }
        }

        // the elements this one holds (content, children, gesture recognizers, spans, image sources...)
        public virtual IEnumerable<Element> LogicalChildren => Enumerable.Empty<Element>();

        internal override IEnumerable<BindableObject> ContextChildren => LogicalChildren;

        public object FindByName(string name)
        {
            for (var element = this; element != null; element = element.Parent)
                if (element.NameScope != null && element.NameScope.TryGetValue(name, out var found)) return found;
            return null;
        }

        // Stand-in shorthand: a property holding a child element.
        protected void SetChild<T>(T value, [CallerMemberName] string name = null) where T : class
        {
            if (Get<T>(null, name) is Element old && !ReferenceEquals(old, value)) old.Parent = null;
            if (value is Element element) element.Parent = this;
            Set(value, name);
        }
    }

    // A collection whose items take its owner as their parent.
    public class ElementCollection<T> : ObservableCollection<T>
    {
        readonly Element owner;
        public ElementCollection(Element owner) => this.owner = owner;

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            if (item is Element element) element.Parent = owner;
        }

        protected override void SetItem(int index, T item)
        {
            if (this[index] is Element old) old.Parent = null;
            base.SetItem(index, item);
            if (item is Element element) element.Parent = owner;
        }

        protected override void RemoveItem(int index)
        {
            if (this[index] is Element old) old.Parent = null;
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            foreach (var item in this) if (item is Element old) old.Parent = null;
            base.ClearItems();
        }
    }

    public class Command : ICommand
    {
        readonly Action<object> execute;
        public Command(Action execute) => this.execute = _ => execute();
        public Command(Action<object> execute) => this.execute = execute;
        public event EventHandler CanExecuteChanged;
        /// <summary>
        /// In this stub CanExecute always returns true and CanExecuteChanged is never raised.
        /// MAUI's Command also takes a canExecute function and raises the event from
        /// ChangeCanExecute.
        /// </summary>
        public bool CanExecute(object parameter) => true;
        public void Execute(object parameter) => execute(parameter);
    }

    public class ResourceDictionary : Dictionary<string, object> { }

    public class DataTemplate
    {
        readonly Func<object> loadTemplate;
        public DataTemplate() { }
        public DataTemplate(Type type) => loadTemplate = () => Routing.Create(type);
        public DataTemplate(Func<object> loadTemplate) => this.loadTemplate = loadTemplate;
        public object CreateContent() => loadTemplate?.Invoke();
    }

    public abstract class TriggerBase : BindableObject
    {
        public IList<Setter> Setters { get; } = new List<Setter>();
    }

    public sealed class DataTrigger : TriggerBase
    {
        public Type TargetType { get; }
        public BindingBase Binding { get; set; }
        public object Value { get; set; }
        public DataTrigger(Type targetType) => TargetType = targetType;
    }

    public sealed class Setter
    {
        public BindableProperty Property { get; set; }
        public object Value { get; set; }
    }

    public enum NamedSize { Default, Micro, Small, Medium, Large, Body, Header, Title, Subtitle, Caption }

    public static class Device
    {
        /// <summary>
        /// These sizes are fixed numbers whatever the platform or element type, unlike MAUI, where
        /// named sizes come from the running platform.
        /// </summary>
        public static double GetNamedSize(NamedSize size, Type targetElementType) => size switch
        {
            NamedSize.Micro => 10, NamedSize.Small or NamedSize.Caption => 14, NamedSize.Medium or NamedSize.Body => 16,
            NamedSize.Large or NamedSize.Subtitle => 22, NamedSize.Header or NamedSize.Title => 24, _ => 14
        };
    }
}

namespace Microsoft.Maui.Controls.Internals
{
    public static class NameScopeExtensions
    {
        public static T FindByName<T>(this Element element, string name) => (T)element.FindByName(name);
    }
}

namespace Microsoft.Maui.Controls
{
    // XAML's <OnPlatform x:TypeArguments="..."><On Platform="..." Value="..."/></OnPlatform>: the loader picks the phone's value
    public class OnPlatform<T> { }
}
