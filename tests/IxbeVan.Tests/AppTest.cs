using ClubServer;
using Device;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IxbeVan.Tests;

// Each test: a fresh club server stand-in on a loopback port, a fresh phone, the app started on it as the platform does.
public abstract class AppTest : IAsyncLifetime
{
    WebApplication server;
    protected Phone Phone { get; private set; }
    protected ClubData Club { get; private set; }

    public async Task InitializeAsync()
    {
        string url;
        (server, url) = await ClubServerHost.StartAsync();
        Club = server.Services.GetRequiredService<ClubData>();
        // The app reads its server from this process-wide variable, so tests must not run in
        // parallel, which the assembly attribute above ensures.
        Environment.SetEnvironmentVariable("IXBEVAN_SERVER", url);
        // Each test gets its own data directory, so no secure storage, cache or files carry over;
        // DisposeAsync deletes it.
        Phone = new Phone(Path.Combine(Path.GetTempPath(), "ixbevan-test-" + Guid.NewGuid()));
        Phone.Start();
    }

    public async Task DisposeAsync()
    {
        Phone.Quit();
        await server.DisposeAsync();
        Directory.Delete(Phone.DataDirectory, true);
    }

    protected string Screen => Phone.Screen();

    protected void LogIn(string username, string password, bool keepMeLoggedIn = false)
    {
        Phone.Type("UsernameEntry", username);
        Phone.Type("PasswordEntry", password);
        if (keepMeLoggedIn) Phone.Tap("KeepMeLoggedInCheck");
        Phone.Tap("LoginButton");
    }

    // the open alert has this title (and its message contains this text); the user answers it
    protected void Alert(string title, string message = null, string answer = null)
    {
        var prompt = Phone.Prompt;
        Assert.True(prompt != null, "no alert is open:\n" + Screen);
        Assert.Equal(title, prompt.Title);
        if (message != null) Assert.Contains(message, prompt.Message);
        // Without an answer, the prompt's last button is pressed.
        Phone.Answer(answer ?? prompt.Buttons[^1]);
    }

    protected T Find<T>(string name) where T : class => Phone.Find<T>(name);

    /// <summary>
    /// Blocks on the async read; a key that is not stored gives null, which the logout checks rely
    /// on.
    /// </summary>
    protected static string Stored(string key) => Microsoft.Maui.Storage.SecureStorage.GetAsync(key).GetAwaiter().GetResult();
}
