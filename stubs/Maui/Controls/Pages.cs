// Stand-in for Microsoft.Maui.Controls (not served for plain net10.0): application, window, pages, Shell navigation,
// modal pages, alerts and action sheets. What a phone shows on top of the page (alerts, action sheets, popups) waits in
// the window's Prompts until the host (the device stand-in or a test) answers it.
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls.PlatformConfiguration;
using Microsoft.Maui.Hosting;

namespace Microsoft.Maui.Controls
{
    public interface INavigation
    {
        Task PushModalAsync(Page page);
        Task<Page> PopModalAsync();
    }

    sealed class NavigationProxy : INavigation
    {
        internal static readonly NavigationProxy Instance = new();
        static Window Window => Application.Current.Windows[0];
        public Task PushModalAsync(Page page) { Window.PushModal(page); return Task.CompletedTask; }
        public Task<Page> PopModalAsync() => Task.FromResult(Window.PopModal());
    }

    // An alert, action sheet or popup waiting for the user's answer.
    public sealed class Prompt
    {
        readonly TaskCompletionSource<object> answer = new();
        public string Kind { get; }
        public string Title { get; }
        public string Message { get; }
        public IReadOnlyList<string> Buttons { get; }
        public Element Content { get; }
        internal Task<object> Answered => answer.Task;

        internal Prompt(string kind, string title, string message, IEnumerable<string> buttons, Element content = null)
        {
            Kind = kind; Title = title; Message = message; Buttons = buttons.Where(b => b != null).ToList(); Content = content;
        }

        // the user's answer: the button pressed (alerts, action sheets) or the popup's result
        public void Answer(object result)
        {
            Application.Current.Windows[0].Prompts.Remove(this);
            answer.TrySetResult(result);
        }
    }

    public interface IConfigPlatform { }

    public interface IPlatformElementConfiguration<out TPlatform, out TElement> where TPlatform : IConfigPlatform where TElement : Element
    {
        TElement Element { get; }
    }

    sealed class PlatformElementConfiguration<TPlatform, TElement> : IPlatformElementConfiguration<TPlatform, TElement>
        where TPlatform : IConfigPlatform where TElement : Element
    {
        public TElement Element { get; init; }
    }

    public class Page : VisualElement
    {
        public static readonly BindableProperty HideSoftInputOnTappedProperty = BindableProperty.Create(nameof(HideSoftInputOnTapped), typeof(bool), typeof(Page));
        public string Title { get => Get<string>(); set => Set(value); }
        public Thickness Padding { get => Get<Thickness>(); set => Set(value); }
        public bool HideSoftInputOnTapped { get => Get<bool>(); set => Set(value); }

        public IPlatformElementConfiguration<T, Page> On<T>() where T : IConfigPlatform => new PlatformElementConfiguration<T, Page> { Element = this };

        public Task DisplayAlert(string title, string message, string cancel)
            => Application.Current.Windows[0].Ask(new Prompt("Alert", title, message, new[] { cancel }));

        public async Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
            => (string)await Application.Current.Windows[0].Ask(new Prompt("Alert", title, message, new[] { accept, cancel })) == accept;

        public async Task<string> DisplayActionSheet(string title, string cancel, string destruction, params string[] buttons)
            => (string)await Application.Current.Windows[0].Ask(new Prompt("Action sheet", title, null, buttons.Append(destruction).Append(cancel)));

        protected virtual void OnAppearing() { }
        protected virtual void OnDisappearing() { }
        protected virtual bool OnBackButtonPressed() => false;

        internal virtual void SendAppearing() => OnAppearing();
        internal virtual void SendDisappearing() => OnDisappearing();
        public bool SendBackButtonPressed() => OnBackButtonPressed();
    }

    [ContentProperty(nameof(Content))]
    public class ContentPage : Page
    {
        public View Content { get => Get<View>(); set => SetChild(value); }
        public override IEnumerable<Element> LogicalChildren => Content == null ? Enumerable.Empty<Element>() : new[] { Content };
    }

    public class Application : Element
    {
        readonly List<Window> windows = new();
        Page mainPage;

        public static Application Current { get; set; }
        public ResourceDictionary Resources { get; set; } = new();
        public IReadOnlyList<Window> Windows => windows;

        public Application() => Current = this;

        public Page MainPage
        {
            get => windows.Count > 0 ? windows[0].Page : mainPage;
            set { if (windows.Count > 0) windows[0].Page = value; else mainPage = value; }
        }

        protected internal virtual Window CreateWindow(IActivationState activationState) => new(mainPage);

        // what the platform does when the app starts: ask the app for its window and show it
        internal Window OpenWindow()
        {
            var window = CreateWindow(null);
            windows.Add(window);
            window.Show();
            return window;
        }
    }

    [ContentProperty(nameof(Page))]
    public class Window : NavigableElement
    {
        Page page;
        bool shown;
        readonly List<Page> modalStack = new();

        public Window(Page page) => this.page = page;

        public IReadOnlyList<Page> ModalStack => modalStack;
        // alerts, action sheets and popups waiting for an answer, the newest last
        public List<Prompt> Prompts { get; } = new();

        public Page Page
        {
            get => page;
            set
            {
                var old = page;
                page = value;
                if (!shown) return;
                old?.SendDisappearing();
                page?.SendAppearing();
            }
        }

        internal void Show() { shown = true; page?.SendAppearing(); }

        internal async Task<object> Ask(Prompt prompt)
        {
            Prompts.Add(prompt);
            return await prompt.Answered;
        }

        internal void PushModal(Page modal)
        {
            modalStack.Add(modal);
            modal.SendAppearing();
        }

        internal Page PopModal()
        {
            if (modalStack.Count == 0) return null;
            var top = modalStack[^1];
            modalStack.RemoveAt(modalStack.Count - 1);
            top.SendDisappearing();
            return top;
        }
    }

    public static class Routing
    {
        static readonly Dictionary<string, Type> routes = new();
        public static void RegisterRoute(string route, Type type) => routes[route] = type;
        internal static Type Find(string route) => routes.GetValueOrDefault(route);

        // pages come from the app's services when it registered them there, else from their parameterless constructor
        internal static object Create(Type type)
            => (MauiApp.Current == null ? null : ActivatorUtilities.GetServiceOrCreateInstance(MauiApp.Current.Services, type))
               ?? Activator.CreateInstance(type);
    }

    public abstract class BaseShellItem : Element
    {
        public string Title { get => Get<string>(); set => Set(value); }
        public string Route { get => Get<string>(); set => Set(value); }
    }

    [ContentProperty(nameof(Items))]
    public class ShellItem : BaseShellItem
    {
        ElementCollection<BaseShellItem> items;
        public IList<BaseShellItem> Items => items ??= new(this);
        public override IEnumerable<Element> LogicalChildren => Items;
    }

    public class TabBar : ShellItem { }

    public class Tab : ShellItem { }

    public class ShellContent : BaseShellItem
    {
        public DataTemplate ContentTemplate { get => Get<DataTemplate>(); set => Set(value); }
        internal Page Page;
        internal readonly List<Page> Stack = new();
        internal Page Current => Stack.Count > 0 ? Stack[^1] : Page ??= Created();

        Page Created()
        {
            var created = (Page)ContentTemplate.CreateContent();
            created.Parent = this;
            return created;
        }

        public override IEnumerable<Element> LogicalChildren => Page == null ? Stack : Stack.Prepend(Page);
    }

    [ContentProperty(nameof(Items))]
    public class Shell : Page
    {
        public static readonly BindableProperty NavBarIsVisibleProperty = BindableProperty.CreateAttached("NavBarIsVisible", typeof(bool), typeof(Shell), true);
        ElementCollection<BaseShellItem> items;
        ShellContent currentContent;
        bool appeared;

        public static Shell Current => Application.Current?.Windows.FirstOrDefault()?.Page as Shell;
        public IList<BaseShellItem> Items => items ??= new(this);
        public override IEnumerable<Element> LogicalChildren => Items;

        // the tabs, in order
        public IReadOnlyList<ShellContent> Contents => Items.SelectMany(Leaves).ToList();
        static IEnumerable<ShellContent> Leaves(BaseShellItem item)
            => item is ShellContent content ? new[] { content } : ((ShellItem)item).Items.SelectMany(Leaves);

        public ShellContent CurrentContent => currentContent ??= Contents.FirstOrDefault();
        public Page CurrentPage => CurrentContent?.Current;

        internal override void SendAppearing() { appeared = true; base.SendAppearing(); CurrentPage?.SendAppearing(); }
        internal override void SendDisappearing() { CurrentPage?.SendDisappearing(); appeared = false; base.SendDisappearing(); }

        void Change(Action change)
        {
            var old = CurrentPage;
            change();
            if (!appeared || ReferenceEquals(old, CurrentPage)) return;
            old?.SendDisappearing();
            CurrentPage?.SendAppearing();
        }

        internal Task Push(Page page)
        {
            page.Parent = CurrentContent;
            Change(() => CurrentContent.Stack.Add(page));
            return Task.CompletedTask;
        }

        // "..": back one page; "//Route": the tab of that route; a registered route: a new page of it on top
        public Task GoToAsync(string route)
        {
            if (route == "..")
            {
                Change(() => { if (CurrentContent.Stack.Count > 0) CurrentContent.Stack.RemoveAt(CurrentContent.Stack.Count - 1); });
                return Task.CompletedTask;
            }
            // This stub matches a tab by its Route or by its Title, with leading slashes trimmed,
            // and does not parse query strings. MAUI Shell matches shell routes rather than titles
            // and hands query parameters to the target page.
            var tab = Contents.FirstOrDefault(c => c.Route == route.TrimStart('/') || c.Title == route.TrimStart('/'));
            if (tab != null) { Change(() => currentContent = tab); return Task.CompletedTask; }
            var type = Routing.Find(route) ?? throw new ArgumentException($"unable to figure out route for: {route}", nameof(route));
            return Push((Page)Routing.Create(type));
        }

        protected override bool OnBackButtonPressed()
        {
            if (CurrentContent.Stack.Count == 0) return false;
            GoToAsync("..");
            return true;
        }
    }
}

namespace Microsoft.Maui.Controls.PlatformConfiguration
{
    public sealed class iOS : IConfigPlatform { }
    public sealed class Android : IConfigPlatform { }
}

namespace Microsoft.Maui.Controls.PlatformConfiguration.AndroidSpecific
{
    public static class Application { }
}

namespace Microsoft.Maui.Controls.PlatformConfiguration.iOSSpecific
{
    using FormsElement = Microsoft.Maui.Controls.Page;

    public static class Page
    {
        public static readonly BindableProperty UseSafeAreaProperty = BindableProperty.CreateAttached("UseSafeArea", typeof(bool), typeof(Page));
        public static void SetUseSafeArea(BindableObject element, bool value) => element.SetValue(UseSafeAreaProperty, value);

        public static IPlatformElementConfiguration<iOS, FormsElement> SetUseSafeArea(this IPlatformElementConfiguration<iOS, FormsElement> config, bool value)
        {
            SetUseSafeArea(config.Element, value);
            return config;
        }
    }
}
