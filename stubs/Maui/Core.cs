// Stand-in for Microsoft.Maui.Core (not served for plain net10.0): the core value types, WeakEventManager and the
// app builder (MauiApp) that the app's files and MauiProgram use.
using System.Reflection;
using System.Runtime.CompilerServices;
using Microsoft.Extensions.DependencyInjection;

namespace Microsoft.Maui
{
    public interface IView { }

    public interface IActivationState { }

    public struct Thickness
    {
        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }
        public Thickness(double uniformSize) : this(uniformSize, uniformSize, uniformSize, uniformSize) { }
        public Thickness(double horizontalSize, double verticalSize) : this(horizontalSize, verticalSize, horizontalSize, verticalSize) { }
        public Thickness(double left, double top, double right, double bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
        public static implicit operator Thickness(double uniformSize) => new(uniformSize);
    }

    public enum TextAlignment { Start, Center, End, Justify }
    [Flags] public enum TextDecorations { None = 0, Underline = 1, Strikethrough = 2 }
    public enum TextTransform { Default, None, Lowercase, Uppercase }
    public enum Aspect { AspectFit, AspectFill, Fill, Center }

    public class Keyboard
    {
        readonly string name;
        Keyboard(string name) => this.name = name;
        public static Keyboard Default { get; } = new("Default");
        public static Keyboard Email { get; } = new("Email");
        public static Keyboard Numeric { get; } = new("Numeric");
        public static Keyboard Telephone { get; } = new("Telephone");
        public override string ToString() => name;
    }

    // Raises events to handlers it holds weakly (static handlers strongly), by event name.
    public class WeakEventManager
    {
        readonly Dictionary<string, List<(WeakReference Target, MethodInfo Method)>> handlers = new();

        public void AddEventHandler(Delegate handler, [CallerMemberName] string eventName = "")
        {
            // A null handler is quietly ignored in this stub and an empty event name is not
            // checked, while the MAUI WeakEventManager throws ArgumentNullException for either.
            if (handler == null) return;
            if (!handlers.TryGetValue(eventName, out var list)) handlers[eventName] = list = new();
            list.Add((handler.Target == null ? null : new WeakReference(handler.Target), handler.Method));
        }

        public void RemoveEventHandler(Delegate handler, [CallerMemberName] string eventName = "")
        {
            if (handler == null || !handlers.TryGetValue(eventName, out var list)) return;
            // Every stored subscription with the same target and method is removed here, so adding
            // a handler twice and then removing it once leaves none. The MAUI WeakEventManager
            // removes only one matching subscription per call.
            list.RemoveAll(h => h.Method == handler.Method && (h.Target == null ? handler.Target == null : h.Target.Target == handler.Target));
        }

        public void HandleEvent(object sender, object args, string eventName)
        {
            if (!handlers.TryGetValue(eventName, out var list)) return;
            list.RemoveAll(h => h.Target != null && !h.Target.IsAlive);
            foreach (var (target, method) in list.ToList())
                method.Invoke(method.IsStatic ? null : target?.Target, new[] { sender, args });
        }
    }
}

namespace Microsoft.Maui.Layouts { public interface ILayoutManager { } }

namespace Microsoft.Maui.Hosting
{
    public interface IFontCollection { IFontCollection AddFont(string filename, string alias = null); }

    public sealed class MauiApp : IDisposable
    {
        internal static MauiApp Current;
        public IServiceProvider Services { get; }
        internal MauiApp(IServiceProvider services) { Services = services; Current = this; }
        public static MauiAppBuilder CreateBuilder() => new();
        public void Dispose() => (Services as IDisposable)?.Dispose();
    }

    public sealed class MauiAppBuilder
    {
        // fonts are not drawn here: the aliases are taken and nothing more
        sealed class Fonts : IFontCollection
        {
            public IFontCollection AddFont(string filename, string alias = null) => this;
        }

        readonly Fonts fonts = new();
        public IServiceCollection Services { get; } = new ServiceCollection();
        public MauiAppBuilder ConfigureFonts(Action<IFontCollection> configureDelegate) { configureDelegate?.Invoke(fonts); return this; }
        public MauiApp Build() => new(Services.BuildServiceProvider());
    }

}

namespace Microsoft.Maui.Controls.Hosting
{
    using Microsoft.Extensions.DependencyInjection;
    using Microsoft.Maui.Hosting;

    public static class AppHostBuilderExtensions
    {
        public static MauiAppBuilder UseMauiApp<TApp>(this MauiAppBuilder builder) where TApp : Application
        {
            builder.Services.AddSingleton<Application, TApp>();
            return builder;
        }
    }
}
