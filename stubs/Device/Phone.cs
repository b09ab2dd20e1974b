// Stand-in for the phone the app runs on (no Android device or emulator here): it installs the device's parts of
// Microsoft.Maui.Essentials (network switch, secure storage in a file, a browser and phone dialer that only record
// what they open, device info, the app's data folder), starts the app as the platform does (MauiProgram.CreateMauiApp,
// then its window), shows the screen as text and does what the user does: tap, type, pick, answer, go back, switch tab.
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Text.Json;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.Communication;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Hosting;
using Microsoft.Maui.Networking;
using Microsoft.Maui.StandIn;
using Microsoft.Maui.Storage;
using OneSignalSDK.DotNet;

namespace Device;

public sealed class Phone
{
    static readonly TimeSpan Patience = TimeSpan.FromSeconds(30);
    readonly UiThread ui = new();
    MauiApp app;

    public string DataDirectory { get; }
    public bool Online { get; set; } = true;
    // what the browser and the phone dialer were asked to open, in order
    public List<string> Opened { get; } = new();
    public Window Window { get; private set; }

    public Phone(string dataDirectory)
    {
        DataDirectory = Directory.CreateDirectory(dataDirectory).FullName;
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo("en-US");   // a US phone
        Install(typeof(Connectivity), "SetCurrent", new Network(this));
        Install(typeof(SecureStorage), "SetDefault", new FileSecureStorage(Path.Combine(DataDirectory, "securestorage.json")));
        Install(typeof(Browser), "SetDefault", new Recorder(this));
        Install(typeof(PhoneDialer), "SetDefault", new Recorder(this));
        Install(typeof(DeviceInfo), "SetCurrent", new Info());
        Install(typeof(FileSystem), "SetCurrent", new Files(DataDirectory));
    }

    static void Install(Type feature, string setter, object implementation)
        => feature.GetMethod(setter, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).Invoke(null, new[] { implementation });

    // Starts the app as the platform does.
    public void Start() => Run(() =>
    {
        app = IxbeVan.MauiProgram.CreateMauiApp();
        Window = Host.Start(app);
    });

    public void Quit()
    {
        app?.Dispose();
        app = null;
        Window = null;
    }

    public void Restart() { Quit(); Start(); }

    // Runs a user's action on the app's UI thread, then lets the app work until it is done or waits for the user.
    public void Run(Action action) => ui.Run(action, () => Window?.Prompts.Count ?? 0, Patience);

    public Prompt Prompt => Window.Prompts.LastOrDefault();
    public Page Page => Host.VisiblePage(Window);

    // what the user sees and can touch: the open popup, else the page
    Element Top => Prompt?.Content ?? (Element)Page;

    public T Find<T>(string name) where T : class => Visible(Top).OfType<T>().FirstOrDefault(e => (e as Element)?.StyleId == name)
        ?? throw new InvalidOperationException($"nothing named {name} on the screen:\n{Screen()}");

    // ---- the user's actions ----

    public void Tap(string target, int index = 0) => Touch(target, index, 1);
    public void DoubleTap(string target, int index = 0) => Touch(target, index, 2);

    void Touch(string target, int index, int taps)
    {
        var element = Target(target, index);
        Run(() =>
        {
            switch (element)
            {
                case Button button when taps == 1: button.SendClicked(); return;
                case ImageButton button when taps == 1: button.SendClicked(); return;
                case CheckBox box: box.IsChecked = !box.IsChecked; return;
                case Switch toggle: toggle.IsToggled = !toggle.IsToggled; return;
                case RadioButton radio: radio.IsChecked = true; return;
            }
            for (var e = element; e != null; e = e.Parent)
            {
                var recognizers = Recognizers(e).Where(r => r.NumberOfTapsRequired == taps).ToList();
                if (recognizers.Count == 0) continue;
                foreach (var recognizer in recognizers) recognizer.SendTapped(e);
                return;
            }
            throw new InvalidOperationException($"{target} can't be tapped");
        });
    }

    public void Type(string entry, string text)
    {
        var input = Target(entry, 0) as InputView ?? throw new InvalidOperationException($"{entry} is not an entry");
        Run(() => { input.Text = text.Length > input.MaxLength ? text[..input.MaxLength] : text; input.Unfocus(); });
    }

    public void Pick(string picker, string item)
    {
        var p = Target(picker, 0) as Picker ?? throw new InvalidOperationException($"{picker} is not a picker");
        var index = p.ItemsSource.IndexOf(item);
        if (index < 0) throw new InvalidOperationException($"{picker} has no item \"{item}\" (it has {Items(p)})");
        Run(() => p.SelectedIndex = index);
    }

    public void PullToRefresh(string name)
    {
        var view = Visible(Top).OfType<RefreshView>().First(r => name == null || r.StyleId == name);
        Run(() => view.IsRefreshing = true);
    }

    // an answer to the open alert or action sheet
    public void Answer(string button)
    {
        var prompt = Prompt ?? throw new InvalidOperationException("no alert is open");
        if (!prompt.Buttons.Contains(button)) throw new InvalidOperationException($"the alert has no button {button}:\n{Screen()}");
        Run(() => prompt.Answer(button));
    }

    // Android's back button: closes an alert, an action sheet or a popup, then a modal page, then a pushed page
    public void Back() => Run(() =>
    {
        if (Prompt is { Content: CommunityToolkit.Maui.Views.Popup { CanBeDismissedByTappingOutsideOfPopup: false } }) return;
        if (Prompt is { } prompt) prompt.Answer(prompt.Kind == "Alert" ? prompt.Buttons[^1] : null);
        else if (Window.ModalStack.Count > 0) Window.Navigation.PopModalAsync();
        else Window.Page?.SendBackButtonPressed();
    });

    public void SwitchTab(string title)
    {
        var shell = Window.Page as Shell ?? throw new InvalidOperationException("no tabs on this screen");
        var tabs = shell.Contents.Select(c => c.Title).ToList();
        if (!tabs.Contains(title)) throw new InvalidOperationException($"no tab \"{title}\" (the tabs: {string.Join(" | ", tabs)})");
        Run(() => shell.GoToAsync("//" + title));
    }

    public void ReceivePush(string title, string subtitle, string body) => Run(() => OneSignal.Notifications.Receive(title, subtitle, body));

    // ---- finding what is on the screen ----

    static IEnumerable<TapGestureRecognizer> Recognizers(Element e) => e switch
    {
        View v => v.GestureRecognizers.OfType<TapGestureRecognizer>(),
        Span s => s.GestureRecognizers.OfType<TapGestureRecognizer>(),
        _ => Enumerable.Empty<TapGestureRecognizer>()
    };

    static IEnumerable<Element> Visible(Element root)
    {
        if (root is VisualElement { IsVisible: false }) yield break;
        yield return root;
        foreach (var child in root.LogicalChildren)
            foreach (var e in Visible(child)) yield return e;
    }

    // by x:Name first, then by the text shown
    Element Target(string target, int index)
    {
        var visible = Visible(Top).ToList();
        var matches = visible.Where(e => e.StyleId == target).ToList();
        if (matches.Count == 0) matches = visible.Where(e => Text(e) == target).ToList();
        if (matches.Count == 0) matches = visible.Where(e => Text(e)?.Contains(target) == true).ToList();
        matches.RemoveAll(e => e is Label { FormattedText: { } f } && f.Spans.Any(matches.Contains));   // the finger lands on the span
        return matches.ElementAtOrDefault(index) ?? throw new InvalidOperationException($"no \"{target}\" on the screen:\n{Screen()}");
    }

    static string Text(Element e) => e switch
    {
        Label l => l.FormattedText?.ToString() ?? l.Text,
        Span s => s.Text,
        Button b => b.Text,
        Image { Source: FileImageSource file } => file.File,
        Image { Source: FontImageSource font } => font.Glyph,
        Image { Source: StreamImageSource stream } => $"{ImageBytes(stream)} bytes",
        InputView i => i.Placeholder ?? (i.Parent as Syncfusion.Maui.Core.SfTextInputLayout)?.Hint,
        RadioButton r => r.Content?.ToString(),
        _ => null
    };

    // ---- the screen as text ----

    public string Screen()
    {
        var text = new StringBuilder();
        if (Window.Page is Shell shell && Window.ModalStack.Count == 0)
            text.AppendLine("Tabs: " + string.Join(" | ", shell.Contents.Select(c => c == shell.CurrentContent ? $"[{c.Title}]" : c.Title)));
        text.AppendLine($"== {Page?.GetType().Name} ==");
        Render(Page, text, 1);
        foreach (var prompt in Window.Prompts)
        {
            text.AppendLine($"== {prompt.Kind}{(prompt.Title == null ? "" : ": " + prompt.Title)} ==");
            if (prompt.Message != null) text.AppendLine("  " + prompt.Message.Replace("\n", "\n  "));
            if (prompt.Content != null) Render(prompt.Content, text, 1);
            if (prompt.Buttons.Count > 0) text.AppendLine("  " + string.Join("  ", prompt.Buttons.Select(b => $"[{b}]")));
        }
        return text.ToString();
    }

    static void Render(Element element, StringBuilder text, int depth)
    {
        if (element == null || element is VisualElement { IsVisible: false }) return;
        var name = element.StyleId == null ? "" : "#" + element.StyleId;
        var line = element switch
        {
            Label l => $"Label{name}: {Text(l)}",
            Button b => $"Button{name}: [{b.Text}]",
            ImageButton b => $"ImageButton{name}",
            Entry e => $"Entry{name}: {(e.IsPassword ? new string('*', e.Text?.Length ?? 0) : e.Text)} ({Text(e)})",
            Editor e => $"Editor{name}: {e.Text}",
            CheckBox c => $"CheckBox{name}: [{(c.IsChecked ? "x" : " ")}]",
            Switch s => $"Switch{name}: {(s.IsToggled ? "on" : "off")}",
            RadioButton r => $"RadioButton{name}: ({(r.IsChecked ? "x" : " ")}) {r.Content}",
            Picker p => $"Picker{name}: {p.SelectedItem} (of {Items(p)})",
            ActivityIndicator a => a.IsRunning ? $"Spinner{name}" : null,
            Image { Source: not null } i => $"Image{name}: {Text(i)}{(i.Scale != 1 ? $" (zoom {i.Scale})" : "")}",
            WebView { Source: UrlWebViewSource url } => $"WebView{name}: {url.Url}",
            Syncfusion.Maui.PdfViewer.SfPdfViewer pdf => $"PdfViewer{name}: {pdf.PageCount} page(s), zoom {pdf.ZoomFactor}, annotation mode {pdf.AnnotationMode}",
            RefreshView { IsRefreshing: true } => "(refreshing)",
            _ => null
        };
        if (line != null)
        {
            var tappable = Ancestors(element).Any(e => Recognizers(e).Any(r => r.NumberOfTapsRequired == 1));
            text.Append(' ', depth * 2).AppendLine(line + (tappable ? "  <tap>" : ""));
        }
        foreach (var child in element.LogicalChildren.Where(c => c is View || c is Page))
            Render(child, text, element is Layout ? depth : depth + 1);
    }

    static string Items(Picker p) => string.Join(" | ", p.ItemsSource?.Cast<object>() ?? Enumerable.Empty<object>());

    static IEnumerable<Element> Ancestors(Element e)
    {
        for (; e != null && e is not Microsoft.Maui.Controls.Page; e = e.Parent) yield return e;
    }

    static long ImageBytes(StreamImageSource source)
    {
        using var stream = source.Stream(CancellationToken.None).Result;
        return stream.Length;
    }

    // ---- the device's parts of Essentials ----

    sealed class Network : IConnectivity
    {
        readonly Phone phone;
        public Network(Phone phone) => this.phone = phone;
        /// <summary>
        /// Unlike Essentials, ConnectivityChanged is never raised here: setting Online changes
        /// these answers but notifies no one.
        /// </summary>
        public IEnumerable<ConnectionProfile> ConnectionProfiles => phone.Online ? new[] { ConnectionProfile.WiFi } : Array.Empty<ConnectionProfile>();
        public NetworkAccess NetworkAccess => phone.Online ? NetworkAccess.Internet : NetworkAccess.None;
        public event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;
    }

    sealed class FileSecureStorage : ISecureStorage
    {
        readonly string file;
        public FileSecureStorage(string file) => this.file = file;
        /// <summary>
        /// Values are kept as plain JSON in a file, unlike Essentials, which encrypts them with the
        /// platform keystore.
        /// </summary>
        Dictionary<string, string> Load() => File.Exists(file) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file)) : new();
        void Save(Dictionary<string, string> values) => File.WriteAllText(file, JsonSerializer.Serialize(values));
        public Task<string> GetAsync(string key) => Task.FromResult(Load().GetValueOrDefault(key));

        public Task SetAsync(string key, string value)
        {
            // Only the value is checked here; Essentials also throws on a null or blank key.
            ArgumentNullException.ThrowIfNull(value);
            var values = Load();
            values[key] = value;
            Save(values);
            return Task.CompletedTask;
        }

        public bool Remove(string key)
        {
            var values = Load();
            var removed = values.Remove(key);
            Save(values);
            return removed;
        }

        public void RemoveAll() => Save(new());
    }

    sealed class Recorder : IBrowser, IPhoneDialer
    {
        readonly Phone phone;
        public Recorder(Phone phone) => this.phone = phone;
        /// <summary>
        /// Always reports support and only records the address, and OpenAsync always returns true.
        /// Essentials launches a real browser or dialer.
        /// </summary>
        public bool IsSupported => true;
        public void Open(string number) => phone.Opened.Add("tel:" + number);
        public Task<bool> OpenAsync(Uri uri, BrowserLaunchOptions options) { phone.Opened.Add(uri.ToString()); return Task.FromResult(true); }
    }

    sealed class Info : IDeviceInfo
    {
        /// <summary>
        /// Fixed answers, so the app always sees a virtual Android 14 phone, not the details of a
        /// real device.
        /// </summary>
        public string Model => "Stand-in Phone";
        public string Manufacturer => "IxbeVan";
        public string Name => "Phone";
        public string VersionString => "14";
        public Version Version => new(14, 0);
        public DevicePlatform Platform => DevicePlatform.Android;
        public DeviceIdiom Idiom => DeviceIdiom.Phone;
        public DeviceType DeviceType => DeviceType.Virtual;
    }

    sealed class Files : IFileSystem
    {
        public Files(string root) { AppDataDirectory = Path.Combine(root, "files"); CacheDirectory = Path.Combine(root, "cache"); }
        public string CacheDirectory { get; }
        public string AppDataDirectory { get; }
        /// <summary>
        /// Reads from the test binary's folder, unlike Essentials, which reads the files bundled in
        /// the app package.
        /// </summary>
        public Task<Stream> OpenAppPackageFileAsync(string filename) => Task.FromResult<Stream>(File.OpenRead(Path.Combine(AppContext.BaseDirectory, filename)));
        public Task<bool> AppPackageFileExistsAsync(string filename) => Task.FromResult(File.Exists(Path.Combine(AppContext.BaseDirectory, filename)));
    }
}
