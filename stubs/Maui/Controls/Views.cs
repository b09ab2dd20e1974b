// Stand-in for Microsoft.Maui.Controls (not served for plain net10.0): the views, layouts, gestures and image sources
// the app's pages use. Nothing is drawn: the device stand-in reads the element tree and prints it as text.
using System.Collections;
using System.Collections.Specialized;
using System.Windows.Input;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui.Controls
{
    public enum StackOrientation { Vertical, Horizontal }
    [Flags] public enum FontAttributes { None = 0, Bold = 1, Italic = 2 }
    public enum EditorAutoSizeOption { Disabled, TextChanges }
    public enum SeparatorVisibility { Default, None }
    public enum ListViewSelectionMode { None, Single }
    public enum GridUnitType { Absolute, Star, Auto }

    public struct LayoutOptions
    {
        public bool Expands { get; }
        /// <summary>
        /// In this stub Alignment is a string such as "Start" or "Fill", whereas MAUI's
        /// LayoutOptions.Alignment is a LayoutAlignment enum value.
        /// </summary>
        public string Alignment { get; }
        LayoutOptions(string alignment, bool expands) { Alignment = alignment; Expands = expands; }
        public static readonly LayoutOptions Start = new("Start", false), Center = new("Center", false), End = new("End", false), Fill = new("Fill", false),
            StartAndExpand = new("Start", true), CenterAndExpand = new("Center", true), EndAndExpand = new("End", true), FillAndExpand = new("Fill", true);
    }

    public struct GridLength
    {
        public double Value { get; }
        public GridUnitType GridUnitType { get; }
        public GridLength(double value) : this(value, GridUnitType.Absolute) { }
        public GridLength(double value, GridUnitType type) { Value = value; GridUnitType = type; }
        public static GridLength Auto => new(1, GridUnitType.Auto);
        public static GridLength Star => new(1, GridUnitType.Star);
    }

    public class FocusEventArgs : EventArgs
    {
        public bool IsFocused { get; }
        public VisualElement VisualElement { get; }
        public FocusEventArgs(VisualElement visualElement, bool isFocused) { VisualElement = visualElement; IsFocused = isFocused; }
    }

    public class CheckedChangedEventArgs : EventArgs
    {
        public bool Value { get; }
        public CheckedChangedEventArgs(bool value) => Value = value;
    }

    public class TappedEventArgs : EventArgs
    {
        public object Parameter { get; }
        public TappedEventArgs(object parameter) => Parameter = parameter;
    }

    public interface IGestureRecognizer { }

    public class GestureRecognizer : Element, IGestureRecognizer { }

    public sealed class TapGestureRecognizer : GestureRecognizer
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(TapGestureRecognizer));
        public ICommand Command { get => Get<ICommand>(); set => Set(value); }
        public object CommandParameter { get => Get<object>(); set => Set(value); }
        public int NumberOfTapsRequired { get => Get(1); set => Set(value); }
        public event EventHandler<TappedEventArgs> Tapped;

        // what the platform does when the user taps the element this recognizer sits on
        public void SendTapped(BindableObject sender)
        {
            // A single call raises Tapped and runs the command whatever NumberOfTapsRequired says.
            // In MAUI a recognizer that needs two taps ignores a single tap.
            Tapped?.Invoke(sender, new TappedEventArgs(CommandParameter));
            if (Command?.CanExecute(CommandParameter) == true) Command.Execute(CommandParameter);
        }
    }

    public abstract class Brush : Element
    {
        public static Brush White => new SolidColorBrush(Colors.White);
        public static implicit operator Brush(Color color) => new SolidColorBrush(color);
    }

    public class SolidColorBrush : Brush
    {
        public Color Color { get; set; }
        public SolidColorBrush() { }
        public SolidColorBrush(Color color) => Color = color;
    }

    public class NavigableElement : Element
    {
        public INavigation Navigation => NavigationProxy.Instance;
    }

    public class VisualElement : NavigableElement
    {
        public static readonly BindableProperty IsVisibleProperty = BindableProperty.Create(nameof(IsVisible), typeof(bool), typeof(VisualElement), true);
        public static readonly BindableProperty RotationProperty = BindableProperty.Create(nameof(Rotation), typeof(double), typeof(VisualElement));

        public bool IsVisible { get => Get(true); set => Set(value); }
        public bool IsEnabled { get => Get(true); set => Set(value); }
        public bool InputTransparent { get => Get<bool>(); set => Set(value); }
        public Color BackgroundColor { get => Get<Color>(); set => Set(value); }
        public double HeightRequest { get => Get(-1d); set => Set(value); }
        public double WidthRequest { get => Get(-1d); set => Set(value); }
        public double Opacity { get => Get(1d); set => Set(value); }
        public double Scale { get => Get(1d); set => Set(value); }
        public double Rotation { get => Get<double>(); set => Set(value); }
        public int ZIndex { get => Get<int>(); set => Set(value); }
        public IList<TriggerBase> Triggers { get; } = new List<TriggerBase>();
        public event EventHandler<FocusEventArgs> Unfocused;

        // the user leaves the element
        public void Unfocus() => Unfocused?.Invoke(this, new FocusEventArgs(this, false));
    }

    public class View : VisualElement, IView
    {
        ElementCollection<IGestureRecognizer> gestureRecognizers;
        public Thickness Margin { get => Get<Thickness>(); set => Set(value); }
        public LayoutOptions HorizontalOptions { get => Get(LayoutOptions.Fill); set => Set(value); }
        public LayoutOptions VerticalOptions { get => Get(LayoutOptions.Fill); set => Set(value); }
        public IList<IGestureRecognizer> GestureRecognizers => gestureRecognizers ??= new(this);
        public override IEnumerable<Element> LogicalChildren => (gestureRecognizers ?? Enumerable.Empty<IGestureRecognizer>()).OfType<Element>();
    }

    [ContentProperty(nameof(Content))]
    public class ContentView : View
    {
        public View Content { get => Get<View>(); set => SetChild(value); }
        public Thickness Padding { get => Get<Thickness>(); set => Set(value); }
        public override IEnumerable<Element> LogicalChildren => base.LogicalChildren.Append(Content).Where(c => c != null);
    }

    [ContentProperty(nameof(Content))]
    public class Border : View
    {
        public View Content { get => Get<View>(); set => SetChild(value); }
        public Thickness Padding { get => Get<Thickness>(); set => Set(value); }
        public Brush Stroke { get => Get<Brush>(); set => Set(value); }
        public double StrokeThickness { get => Get(1d); set => Set(value); }
        public Shape StrokeShape { get => Get<Shape>(); set => Set(value); }
        public override IEnumerable<Element> LogicalChildren => base.LogicalChildren.Append(Content).Where(c => c != null);
    }

    public class Frame : ContentView
    {
        public float CornerRadius { get => Get(-1f); set => Set(value); }
        public Color BorderColor { get => Get<Color>(); set => Set(value); }
        public bool HasShadow { get => Get(true); set => Set(value); }
    }

    [ContentProperty(nameof(Content))]
    public class ScrollView : View
    {
        public View Content { get => Get<View>(); set => SetChild(value); }
        public Thickness Padding { get => Get<Thickness>(); set => Set(value); }
        public override IEnumerable<Element> LogicalChildren => base.LogicalChildren.Append(Content).Where(c => c != null);
    }

    public class RefreshView : ContentView
    {
        public ICommand Command { get => Get<ICommand>(); set => Set(value); }
        public event EventHandler Refreshing;

        public bool IsRefreshing
        {
            get => Get<bool>();
            set
            {
                if (!Set(value) || !value) return;
                Refreshing?.Invoke(this, EventArgs.Empty);
                Command?.Execute(null);
            }
        }
    }

    [ContentProperty(nameof(Children))]
    public class Layout : View
    {
        ElementCollection<IView> children;
        public IList<IView> Children => children ??= new(this);
        public int Count => Children.Count;
        public Thickness Padding { get => Get<Thickness>(); set => Set(value); }
        public override IEnumerable<Element> LogicalChildren => base.LogicalChildren.Concat(Children.OfType<Element>());
    }

    public class StackBase : Layout
    {
        public double Spacing { get => Get<double>(); set => Set(value); }
    }

    public class StackLayout : StackBase
    {
        public StackOrientation Orientation { get => Get<StackOrientation>(); set => Set(value); }
    }

    public class VerticalStackLayout : StackBase { }

    public class HorizontalStackLayout : StackBase { }

    public class RowDefinition : BindableObject
    {
        public GridLength Height { get => Get(GridLength.Star); set => Set(value); }
        public RowDefinition() { }
        public RowDefinition(GridLength height) => Height = height;
    }

    public class ColumnDefinition : BindableObject
    {
        public GridLength Width { get => Get(GridLength.Star); set => Set(value); }
        public ColumnDefinition() { }
        public ColumnDefinition(GridLength width) => Width = width;
    }

    public class DefinitionCollection<T> : List<T>
    {
        public DefinitionCollection(params T[] definitions) : base(definitions) { }
    }

    public sealed class RowDefinitionCollection : DefinitionCollection<RowDefinition>
    {
        public RowDefinitionCollection(params RowDefinition[] definitions) : base(definitions) { }
    }

    public sealed class ColumnDefinitionCollection : DefinitionCollection<ColumnDefinition>
    {
        public ColumnDefinitionCollection(params ColumnDefinition[] definitions) : base(definitions) { }
    }

    public class Grid : Layout
    {
        public static readonly BindableProperty RowProperty = BindableProperty.CreateAttached("Row", typeof(int), typeof(Grid));
        public static readonly BindableProperty ColumnProperty = BindableProperty.CreateAttached("Column", typeof(int), typeof(Grid));
        public static readonly BindableProperty RowSpanProperty = BindableProperty.CreateAttached("RowSpan", typeof(int), typeof(Grid), 1);
        public static readonly BindableProperty ColumnSpanProperty = BindableProperty.CreateAttached("ColumnSpan", typeof(int), typeof(Grid), 1);

        public RowDefinitionCollection RowDefinitions { get => Get(new RowDefinitionCollection()); set => Set(value); }
        public ColumnDefinitionCollection ColumnDefinitions { get => Get(new ColumnDefinitionCollection()); set => Set(value); }
        public double RowSpacing { get => Get<double>(); set => Set(value); }
        public double ColumnSpacing { get => Get<double>(); set => Set(value); }

        public Grid()
        {
            RowDefinitions = new RowDefinitionCollection();
            ColumnDefinitions = new ColumnDefinitionCollection();
        }

        public void Add(IView view, int column = 0, int row = 0)
        {
            if (view is BindableObject b) { SetColumn(b, column); SetRow(b, row); }
            Children.Add(view);
        }

        public static void SetRow(BindableObject bindable, int value) => bindable.SetValue(RowProperty, value);
        public static void SetColumn(BindableObject bindable, int value) => bindable.SetValue(ColumnProperty, value);
        public static void SetRowSpan(BindableObject bindable, int value) => bindable.SetValue(RowSpanProperty, value);
        public static void SetColumnSpan(BindableObject bindable, int value) => bindable.SetValue(ColumnSpanProperty, value);
    }

    [ContentProperty(nameof(Text))]
    public class Label : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(Label));
        public string Text { get => Get<string>(); set => Set(value); }
        public FormattedString FormattedText { get => Get<FormattedString>(); set => SetChild(value); }
        public Color TextColor { get => Get<Color>(); set => Set(value); }
        public double FontSize { get => Get(14d); set => Set(value); }
        public FontAttributes FontAttributes { get => Get<FontAttributes>(); set => Set(value); }
        public string FontFamily { get => Get<string>(); set => Set(value); }
        public TextAlignment HorizontalTextAlignment { get => Get<TextAlignment>(); set => Set(value); }
        public TextAlignment VerticalTextAlignment { get => Get<TextAlignment>(); set => Set(value); }
        public TextDecorations TextDecorations { get => Get<TextDecorations>(); set => Set(value); }
        public Thickness Padding { get => Get<Thickness>(); set => Set(value); }
        public override IEnumerable<Element> LogicalChildren => base.LogicalChildren.Append(FormattedText).Where(c => c != null);
    }

    [ContentProperty(nameof(Spans))]
    public class FormattedString : Element
    {
        ElementCollection<Span> spans;
        public IList<Span> Spans => spans ??= new(this);
        public override IEnumerable<Element> LogicalChildren => Spans;
        public override string ToString() => string.Concat(Spans.Select(s => s.Text));
    }

    [ContentProperty(nameof(Text))]
    public class Span : Element
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(Span));
        ElementCollection<IGestureRecognizer> gestureRecognizers;
        public string Text { get => Get<string>(); set => Set(value); }
        public Color TextColor { get => Get<Color>(); set => Set(value); }
        public double FontSize { get => Get(14d); set => Set(value); }
        public FontAttributes FontAttributes { get => Get<FontAttributes>(); set => Set(value); }
        public TextDecorations TextDecorations { get => Get<TextDecorations>(); set => Set(value); }
        public IList<IGestureRecognizer> GestureRecognizers => gestureRecognizers ??= new(this);
        public override IEnumerable<Element> LogicalChildren => (gestureRecognizers ?? Enumerable.Empty<IGestureRecognizer>()).OfType<Element>();
    }

    public abstract class ImageSource : Element
    {
        public static ImageSource FromFile(string file) => new FileImageSource { File = file };
        public static ImageSource FromStream(Func<Stream> stream) => new StreamImageSource { Stream = _ => Task.FromResult(stream()) };
        public static implicit operator ImageSource(string source) => FromFile(source);
    }

    public sealed class FileImageSource : ImageSource
    {
        public string File { get => Get<string>(); set => Set(value); }
    }

    public sealed class StreamImageSource : ImageSource
    {
        public Func<CancellationToken, Task<Stream>> Stream { get => Get<Func<CancellationToken, Task<Stream>>>(); set => Set(value); }
    }

    public sealed class FontImageSource : ImageSource
    {
        public static readonly BindableProperty ColorProperty = BindableProperty.Create(nameof(Color), typeof(Color), typeof(FontImageSource));
        public string Glyph { get => Get<string>(); set => Set(value); }
        public Color Color { get => Get<Color>(); set => Set(value); }
        public double Size { get => Get(30d); set => Set(value); }
        public string FontFamily { get => Get<string>(); set => Set(value); }
    }

    public class Image : View
    {
        public ImageSource Source { get => Get<ImageSource>(); set => SetChild(value); }
        public Aspect Aspect { get => Get<Aspect>(); set => Set(value); }
        public override IEnumerable<Element> LogicalChildren => base.LogicalChildren.Append(Source).Where(c => c != null);
    }

    public class ImageButton : View
    {
        public ImageSource Source { get => Get<ImageSource>(); set => SetChild(value); }
        public event EventHandler Clicked;
        public override IEnumerable<Element> LogicalChildren => base.LogicalChildren.Append(Source).Where(c => c != null);

        // what the platform does when the user taps the button
        public void SendClicked() => Clicked?.Invoke(this, EventArgs.Empty);
    }

    public class Button : View
    {
        public sealed class ButtonContentLayout
        {
            public string Position { get; }
            public double Spacing { get; }
            public ButtonContentLayout(string position, double spacing) { Position = position; Spacing = spacing; }
        }

        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(Button));
        public string Text { get => Get<string>(); set => Set(value); }
        public ICommand Command { get => Get<ICommand>(); set => Set(value); }
        public object CommandParameter { get => Get<object>(); set => Set(value); }
        public Color TextColor { get => Get<Color>(); set => Set(value); }
        public Color BorderColor { get => Get<Color>(); set => Set(value); }
        public double BorderWidth { get => Get<double>(); set => Set(value); }
        public int CornerRadius { get => Get<int>(); set => Set(value); }
        public double FontSize { get => Get(14d); set => Set(value); }
        public FontAttributes FontAttributes { get => Get<FontAttributes>(); set => Set(value); }
        public TextTransform TextTransform { get => Get<TextTransform>(); set => Set(value); }
        public ButtonContentLayout ContentLayout { get => Get<ButtonContentLayout>(); set => Set(value); }
        public event EventHandler Clicked;

        // what the platform does when the user taps the button
        public void SendClicked()
        {
            // In this stub Clicked is raised and the command runs even when IsEnabled is false.
            // MAUI ignores clicks on a disabled button.
            Clicked?.Invoke(this, EventArgs.Empty);
            if (Command?.CanExecute(CommandParameter) == true) Command.Execute(CommandParameter);
        }
    }

    public class InputView : View
    {
        public string Text { get => Get<string>(); set => Set(value); }
        public string Placeholder { get => Get<string>(); set => Set(value); }
        public Keyboard Keyboard { get => Get(Keyboard.Default); set => Set(value); }
        public int MaxLength { get => Get(int.MaxValue); set => Set(value); }
        public double FontSize { get => Get(14d); set => Set(value); }
    }

    public class Entry : InputView
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(Entry), null, BindingMode.TwoWay);
        public bool IsPassword { get => Get<bool>(); set => Set(value); }
    }

    public class Editor : InputView
    {
        public EditorAutoSizeOption AutoSize { get => Get<EditorAutoSizeOption>(); set => Set(value); }
    }

    public class CheckBox : View
    {
        public static readonly BindableProperty IsCheckedProperty = BindableProperty.Create(nameof(IsChecked), typeof(bool), typeof(CheckBox), false, BindingMode.TwoWay);
        public bool IsChecked { get => Get<bool>(); set => Set(value); }
    }

    public class Switch : View
    {
        public bool IsToggled { get => Get<bool>(); set => Set(value); }
    }

    [ContentProperty(nameof(Content))]
    public class RadioButton : View
    {
        public object Content { get => Get<object>(); set => Set(value); }
        public object Value { get => Get<object>(); set => Set(value); }
        public double FontSize { get => Get(14d); set => Set(value); }
        public event EventHandler<CheckedChangedEventArgs> CheckedChanged;

        public bool IsChecked
        {
            get => Get<bool>();
            set
            {
                if (!Set(value)) return;
                // In this stub only RadioButtons in the same direct Layout are unchecked, and
                // GroupName is never consulted. In MAUI, buttons that share a GroupName form one
                // group wherever they sit.
                if (value && Parent is Layout group)
                    foreach (var other in group.Children.OfType<RadioButton>().Where(r => r != this)) other.IsChecked = false;
                CheckedChanged?.Invoke(this, new CheckedChangedEventArgs(value));
                if (value && Parent != null) Parent.SetValue(RadioButtonGroup.SelectedValueProperty, Value);
            }
        }
    }

    public static class RadioButtonGroup
    {
        public static readonly BindableProperty GroupNameProperty = BindableProperty.CreateAttached("GroupName", typeof(string), typeof(RadioButtonGroup));
        public static readonly BindableProperty SelectedValueProperty = BindableProperty.CreateAttached("SelectedValue", typeof(object), typeof(RadioButtonGroup), null, BindingMode.TwoWay);
        public static void SetGroupName(BindableObject bindable, string groupName) => bindable.SetValue(GroupNameProperty, groupName);
    }

    public class Picker : View
    {
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(Picker), null, BindingMode.TwoWay);
        public string Title { get => Get<string>(); set => Set(value); }
        public double FontSize { get => Get(14d); set => Set(value); }
        public IList ItemsSource { get => Get<IList>(); set => Set(value); }
        public event EventHandler SelectedIndexChanged;

        public int SelectedIndex
        {
            get => Get(-1);
            set
            {
                if (!Set(value)) return;
                SelectedItem = ItemsSource != null && value >= 0 && value < ItemsSource.Count ? ItemsSource[value] : null;
                SelectedIndexChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public object SelectedItem
        {
            get => Get<object>();
            set { if (Set(value) && ItemsSource != null) SelectedIndex = ItemsSource.IndexOf(value); }
        }
    }

    public class ActivityIndicator : View
    {
        public static readonly BindableProperty IsRunningProperty = BindableProperty.Create(nameof(IsRunning), typeof(bool), typeof(ActivityIndicator));
        public bool IsRunning { get => Get<bool>(); set => Set(value); }
        public Color Color { get => Get<Color>(); set => Set(value); }
    }

    public class BoxView : View
    {
        public Color Color { get => Get<Color>(); set => Set(value); }
    }

    public abstract class WebViewSource : BindableObject
    {
        public static implicit operator WebViewSource(string url) => new UrlWebViewSource { Url = url };
    }

    public sealed class UrlWebViewSource : WebViewSource
    {
        public string Url { get; set; }
    }

    public class WebView : View
    {
        public WebViewSource Source { get => Get<WebViewSource>(); set => Set(value); }
    }

    // Materializes its item template once per item of its items source.
    public class ItemsView : View
    {
        readonly List<View> items = new();

        public IEnumerable ItemsSource
        {
            get => Get<IEnumerable>();
            set
            {
                if (ItemsSource is INotifyCollectionChanged old) old.CollectionChanged -= OnCollectionChanged;
                Set(value);
                if (value is INotifyCollectionChanged observable) observable.CollectionChanged += OnCollectionChanged;
                Materialize();
            }
        }

        public DataTemplate ItemTemplate { get => Get<DataTemplate>(); set { Set(value); Materialize(); } }
        public override IEnumerable<Element> LogicalChildren => base.LogicalChildren.Concat(items);

        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => Materialize();

        /// <summary>
        /// Every change to the items source, the template or the observed collection discards all
        /// item views and builds a fresh one per item. State held in item views, such as typed
        /// text, therefore does not survive a change. MAUI's CollectionView instead updates only
        /// the affected items and recycles views.
        /// </summary>
        void Materialize()
        {
            foreach (var old in items) old.Parent = null;
            items.Clear();
            if (ItemsSource == null) return;
            foreach (var item in ItemsSource)
            {
                var view = ItemTemplate?.CreateContent() as View ?? new Label { Text = item?.ToString() };
                view.BindingContext = item;
                view.Parent = this;
                items.Add(view);
            }
        }
    }

    public class CollectionView : ItemsView { }

    public class ListView : ItemsView
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(ListView));
        public bool HasUnevenRows { get => Get<bool>(); set => Set(value); }
        public SeparatorVisibility SeparatorVisibility { get => Get<SeparatorVisibility>(); set => Set(value); }
        public ListViewSelectionMode SelectionMode { get => Get<ListViewSelectionMode>(); set => Set(value); }
    }
}

namespace Microsoft.Maui.Controls.Shapes
{
    public abstract class Shape : View
    {
        public Brush Stroke { get => Get<Brush>(); set => Set(value); }
        public double StrokeThickness { get => Get(1d); set => Set(value); }
    }

    public sealed class Rectangle : Shape { }

    public sealed class RoundRectangle : Shape
    {
        public double CornerRadius { get => Get<double>(); set => Set(value); }
    }

    public sealed class Line : Shape
    {
        public double Y2 { get => Get<double>(); set => Set(value); }
    }
}
