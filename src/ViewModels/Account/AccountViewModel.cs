/*
 * Loads cached club membership data from the MonkeyCache file barrel and turns three of its fields
 * into flags that decide which badge images are visible. Init runs in the constructor and again
 * from OnAppearing, so the flags are re-read from the cache each time the page appears. Every
 * setter raises PropertyChanged through a WeakEventManager, so bindings update without the view
 * model strongly holding its subscribers.
 */
using MonkeyCache.FileStore;
using System.ComponentModel;
using System.Text.Json.Nodes;
using Microsoft.Maui.Controls.Shapes;

namespace IxbeVan.ViewModels.Account;

public class AccountViewModel : INotifyPropertyChanged
{
    readonly WeakEventManager weakEventManager = new();
    /// <summary>
    /// Explicit interface event whose add and remove go to the weak manager rather than a delegate
    /// field.
    /// </summary>
    event PropertyChangedEventHandler? INotifyPropertyChanged.PropertyChanged
    {
        add => weakEventManager.AddEventHandler(value, nameof(INotifyPropertyChanged.PropertyChanged));
        remove => weakEventManager.RemoveEventHandler(value, nameof(INotifyPropertyChanged.PropertyChanged));
    }

    private bool _xscaperImageVisible;
    private bool _lifetimeImageVisible;
    private bool _veteranImageVisible;

    public AccountViewModel()
    {
        Init();
    }

    public void OnAppearing()
    {
        Init();
    }

    public void Init()
    {
        // Needs a cached entry with a CLUBINFO node holding all three keys; otherwise indexing
        // throws.
        JsonObject clubinfo = Barrel.Current.Get<JsonObject>("clubinfo_key");
        XscaperImageVisible = clubinfo["CLUBINFO"]["XSCAPER"].ToString() == "True" ? true : false;
        // DEXP needs at least three characters: "LIFETIME" gives "LIF" and true, while a shorter
        // value makes Substring throw.
        LifetimeImageVisible = clubinfo["CLUBINFO"]["DEXP"].ToString().Substring(0,3) == "LIF" ? true : false;
        VeteranImageVisible = clubinfo["CLUBINFO"]["MILITARYVETERAN"].ToString() == "True" ? true : false;
    }

    public bool XscaperImageVisible
    {
        get => _xscaperImageVisible;
        set
        {
            // Raises the change event even when the value is unchanged.
            _xscaperImageVisible = value;
            weakEventManager.HandleEvent(this, new PropertyChangedEventArgs(nameof(XscaperImageVisible)), nameof(INotifyPropertyChanged.PropertyChanged));
        }
    }
    public bool LifetimeImageVisible
    {
        get => _lifetimeImageVisible;
        set
        {
            _lifetimeImageVisible = value;
            weakEventManager.HandleEvent(this, new PropertyChangedEventArgs(nameof(LifetimeImageVisible)), nameof(INotifyPropertyChanged.PropertyChanged));
        }
    }
    public bool VeteranImageVisible
    {
        get => _veteranImageVisible;
        set
        {
            _veteranImageVisible = value;
            weakEventManager.HandleEvent(this, new PropertyChangedEventArgs(nameof(VeteranImageVisible)), nameof(INotifyPropertyChanged.PropertyChanged));
        }
    }
}
