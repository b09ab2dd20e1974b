/*
 * A popup that lists the pickable dates of one month as buttons and closes with the picked date in
 * en-US short form, or with "Back". The constructor fixes the first pickable date and the blackout
 * list and opens on that date's month. The month buttons move the month field and rebuild the list
 * through PopulateDates.
 */
using System.Globalization;
using CommunityToolkit.Maui.Views;
using IxbeVan.ViewModels.MailService;

namespace IxbeVan.Views.Commons;

public partial class CalendarPopup : Popup
{
    readonly CalendarPopupViewModel viewModel;
    /// <summary>
    /// A fixed culture keeps the month names and the returned date string independent of the
    /// phone's settings.
    /// </summary>
    readonly CultureInfo culture = CultureInfo.CreateSpecificCulture("en-US");
    readonly DateTime firstDate;
    readonly List<DateTime> blackOutDates;
    DateTime month;

    public CalendarPopup(string startOrEnd, DateTime minStartDate, DateTime minEndDate, List<DateTime> blackOutDates)
    {
        viewModel = new CalendarPopupViewModel();
        BindingContext = viewModel;
        InitializeComponent();

        SelectDateLabel.Text = startOrEnd == "Start" ? "Select Start Date" : "Select End Date";

        // The calendar opens on the month of the first date that can be picked
        firstDate = (startOrEnd == "Start" ? minStartDate : minEndDate).Date;
        this.blackOutDates = blackOutDates;
        month = new DateTime(firstDate.Year, firstDate.Month, 1);
        PopulateDates();
    }

    /// <summary>
    /// This method shows the month and fills the dates section with its business days from the first date on,
    /// skipping weekends and the blackout dates
    /// </summary>
    public void PopulateDates()
    {
        MonthLabel.Text = month.ToString("MMMM yyyy", culture);
        // month is always the first of a month, so the back button shows only once the shown month
        // starts after firstDate. With firstDate on the 15th of March, March 1 hides it and April
        // 1 shows it; a firstDate of March 1 equals month and hides it too. Moving forward has no
        // limit.
        PreviousMonthButton.IsVisible = month > firstDate;
        DatesStackLayout.Children.Clear();
        for (DateTime date = month; date.Month == month.Month; date = date.AddDays(1))
        {
            // Contains compares whole DateTime values, so a blackout entry matches only when it is
            // at midnight, like date.
            if (date >= firstDate && date.DayOfWeek != DayOfWeek.Saturday && date.DayOfWeek != DayOfWeek.Sunday && (blackOutDates == null || !blackOutDates.Contains(date)))
            {
                var dateButton = new Button
                {
                    Text = date.ToString("ddd M/d/yyyy", culture),
                    TextColor = Colors.White,
                    BackgroundColor = Color.FromArgb("#354e5c"),
                    FontSize = 18,
                    Margin = new Thickness(20, 5, 20, 5),
                    CornerRadius = 5,
                    CommandParameter = date.ToString("d", culture)
                };
                dateButton.Clicked += DateButton_Clicked;
                DatesStackLayout.Children.Add(dateButton);
            }
        }
    }

    private void PreviousMonthButton_Clicked(object sender, EventArgs e)
    {
        month = month.AddMonths(-1);
        PopulateDates();
    }

    private void NextMonthButton_Clicked(object sender, EventArgs e)
    {
        month = month.AddMonths(1);
        PopulateDates();
    }

    private async void DateButton_Clicked(object sender, EventArgs e)
    {
        // The date (en-US short date) is in the CommandParameter
        viewModel.SelectedDate = ((Button)sender).CommandParameter.ToString();
        await CloseAsync(viewModel.SelectedDate);
    }

    private async void BackButton_Clicked(object sender, EventArgs e)
    {
        await CloseAsync("Back");
    }
}
