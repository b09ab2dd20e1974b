// Stand-in for CommunityToolkit.Maui (not served for plain net10.0): popups, the expander, the file saver and the
// builder call, as far as the app's files use them. A popup is shown to the host as a prompt; ShowPopupAsync returns
// what CloseAsync(result) gives (Close() gives null).
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Hosting;
using Microsoft.Maui.Storage;

namespace CommunityToolkit.Maui
{
    public sealed class Options { }

    public static class AppBuilderExtensions
    {
        /// <summary>
        /// Only the options delegate is run here; CommunityToolkit's call also registers the
        /// toolkit's handlers and services on the builder.
        /// </summary>
        public static MauiAppBuilder UseMauiCommunityToolkit(this MauiAppBuilder builder, Action<Options> options = null)
        {
            options?.Invoke(new Options());
            return builder;
        }
    }
}

namespace CommunityToolkit.Maui.Alerts { public static class Toast { } }

namespace CommunityToolkit.Maui.Core.Extensions { public static class ObservableCollectionExtensions { } }

namespace CommunityToolkit.Maui.Views
{
    [ContentProperty(nameof(Content))]
    public class Popup : Element
    {
        internal Prompt Prompt;
        public View Content { get => Get<View>(); set => SetChild(value); }
        public bool CanBeDismissedByTappingOutsideOfPopup { get => Get(true); set => Set(value); }
        public override IEnumerable<Element> LogicalChildren => Content == null ? Enumerable.Empty<Element>() : new[] { Content };

        public void Close(object result = null) => Prompt?.Answer(result);

        public Task CloseAsync(object result = null, CancellationToken token = default)
        {
            Close(result);
            return Task.CompletedTask;
        }
    }

    public static class PopupExtensions
    {
        /// <summary>
        /// The page and token are not used in this stub: the popup always goes to the first
        /// window's prompt and cannot be cancelled, unlike CommunityToolkit.
        /// </summary>
        public static Task<object> ShowPopupAsync(this Page page, Popup popup, CancellationToken token = default)
        {
            popup.Prompt = new Prompt("Popup", null, null, Array.Empty<string>(), popup);
            return Application.Current.Windows[0].Ask(popup.Prompt);
        }
    }

    [ContentProperty(nameof(Content))]
    public class Expander : ContentView
    {
        public static readonly BindableProperty IsExpandedProperty = BindableProperty.Create(nameof(IsExpanded), typeof(bool), typeof(Expander), false, BindingMode.TwoWay);
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(System.Windows.Input.ICommand), typeof(Expander));
        public IView Header { get => Get<IView>(); set => SetChild(value); }
        public System.Windows.Input.ICommand Command { get => Get<System.Windows.Input.ICommand>(); set => Set(value); }
        public bool IsExpanded { get => Get<bool>(); set { if (Set(value)) Command?.Execute(null); } }
        public override IEnumerable<Element> LogicalChildren
            => Header is Element header ? base.LogicalChildren.Where(c => IsExpanded || c != Content).Prepend(header) : base.LogicalChildren;
    }
}

namespace CommunityToolkit.Maui.Storage
{
    public sealed record FileSaverResult(string FilePath, Exception Exception)
    {
        public bool IsSuccessful => Exception == null;
    }

    public interface IFileSaver
    {
        Task<FileSaverResult> SaveAsync(string fileName, Stream stream, CancellationToken cancellationToken = default);
    }

    // Saves into the phone's Documents folder (the app's data directory here).
    public sealed class FileSaver : IFileSaver
    {
        public static IFileSaver Default { get; } = new FileSaver();

        /// <summary>
        /// No folder picker is shown here, unlike CommunityToolkit's FileSaver, which asks the user
        /// where to save. File.Create overwrites any existing file of the same name.
        /// </summary>
        public async Task<FileSaverResult> SaveAsync(string fileName, Stream stream, CancellationToken cancellationToken = default)
        {
            try
            {
                var folder = Directory.CreateDirectory(Path.Combine(FileSystem.Current.AppDataDirectory, "Documents")).FullName;
                var path = Path.Combine(folder, fileName);
                await using var file = File.Create(path);
                await stream.CopyToAsync(file, cancellationToken);
                return new FileSaverResult(path, null);
            }
            catch (Exception e) { return new FileSaverResult(null, e); }
        }
    }
}
