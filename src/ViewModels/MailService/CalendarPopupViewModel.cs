/*
 * Holds the date chosen in a calendar popup as a string and raises PropertyChanged for bound views
 * whenever it is set.
 */
using System.ComponentModel;

namespace IxbeVan.ViewModels.MailService;

internal class CalendarPopupViewModel : INotifyPropertyChanged
{
    private readonly Microsoft.Maui.WeakEventManager weakEventManager = new Microsoft.Maui.WeakEventManager();

    /// <summary>
    /// Handlers are held weakly, so a view bound to this model can be collected without
    /// unsubscribing.
    /// </summary>
    event PropertyChangedEventHandler? INotifyPropertyChanged.PropertyChanged
    {
        add { weakEventManager.AddEventHandler(value, "PropertyChanged"); }
        remove { weakEventManager.RemoveEventHandler(value, "PropertyChanged"); }
    }

    string _selectedDate;

    public string SelectedDate
    {
        get { return _selectedDate; }
        set { _selectedDate = value; weakEventManager.HandleEvent(this, new PropertyChangedEventArgs(nameof(SelectedDate)), "PropertyChanged"); }
    }

    public CalendarPopupViewModel()
    {

    }

}
