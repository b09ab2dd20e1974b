// Stand-in for the phone: starts the club server stand-in on a loopback port (or uses --server URL), points the app's
// server setting (IXBEVAN_SERVER) at it, starts the app and prints its screen after each action read from standard
// input (typed, or a script piped in). Phone data (secure storage, cache, files) stays in --data DIR between runs.
using Device;

string server = null, data = Path.Combine(Path.GetTempPath(), "ixbevan-phone");
for (var i = 0; i + 1 < args.Length; i += 2)
{
    if (args[i] == "--server") server = args[i + 1];
    else if (args[i] == "--data") data = args[i + 1];
}
if (server == null) server = (await ClubServer.ClubServerHost.StartAsync()).BaseUrl;
Environment.SetEnvironmentVariable("IXBEVAN_SERVER", server);
Console.WriteLine($"club server: {server}   phone data: {data}   (type help for the actions)");

var phone = new Phone(data);
try
{
    phone.Start();
    Console.Write(phone.Screen());
    string line;
    while ((line = Console.ReadLine()) != null)
    {
        line = line.Trim();
        if (line.Length == 0 || line.StartsWith('#')) continue;
        Console.WriteLine("> " + line);
        var space = line.IndexOf(' ');
        var verb = space < 0 ? line : line[..space];
        var rest = space < 0 ? "" : line[(space + 1)..].Trim();
        var (target, nth) = rest.LastIndexOf(" #") is var hash and > 0 && int.TryParse(rest[(hash + 2)..], out var n) ? (rest[..hash], n - 1) : (rest, 0);
        try
        {
            switch (verb)
            {
                case "quit": return 0;
                case "help": Console.WriteLine(Help); continue;
                case "tap": phone.Tap(target, nth); break;
                case "doubletap": phone.DoubleTap(target, nth); break;
                case "type": var (entry, text) = Split(rest); phone.Type(entry, text); break;
                case "pick": var (picker, item) = Split(rest); phone.Pick(picker, item); break;
                case "answer": phone.Answer(rest); break;
                case "back": phone.Back(); break;
                case "tab": phone.SwitchTab(rest); break;
                case "refresh": phone.PullToRefresh(rest.Length == 0 ? null : rest); break;
                case "offline": phone.Online = false; break;
                case "online": phone.Online = true; break;
                case "push": var parts = (rest + "||").Split('|'); phone.ReceivePush(parts[0], parts[1], parts[2]); break;
                case "restart": phone.Restart(); break;
                case "wait": phone.Run(null); break;
                case "screen": break;
                default: Console.WriteLine("unknown action; type help"); continue;
            }
        }
        catch (InvalidOperationException e) { Console.WriteLine(e.Message); continue; }
        foreach (var opened in phone.Opened) Console.WriteLine($"(the phone opened {opened})");
        phone.Opened.Clear();
        Console.Write(phone.Screen());
    }
}
catch (Exception e)
{
    Console.WriteLine("The app stopped: " + e);
    return 1;
}
return 0;

// "name: text" or "name text"
static (string, string) Split(string rest)
{
    var colon = rest.IndexOf(':');
    var at = colon > 0 ? colon : rest.IndexOf(' ');
    return at < 0 ? (rest, "") : (rest[..at].Trim(), rest[(at + 1)..].Trim());
}

partial class Program
{
    const string Help = """
        tap <name or text> [#n]       tap a button, link, row, check box or switch (#n: the n-th of that text)
        doubletap <name or text>      double-tap (zoom an image)
        type <entry>: <text>          type into an entry or editor (by name or placeholder)
        pick <picker>: <item>         choose an item of a picker
        answer <button>               answer the open alert or action sheet
        back                          the phone's back button
        tab <title>                   switch to a tab (Home, Mail Service, Scan Service, Misc)
        refresh [name]                pull to refresh
        offline | online              switch the phone's internet off or on
        push <title>|<subtitle>|<body> a push notification arrives
        restart                       quit the app and start it again
        wait                          let the app finish what it is doing
        screen                        show the screen again
        quit                          leave
        """;
}
