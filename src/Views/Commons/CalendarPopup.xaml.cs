using System.Globalization;
using CommunityToolkit.Maui.Views;
using IxbeVan.ViewModels.MailService;

namespace IxbeVan.Views.Commons;

public partial class CalendarPopup : Popup
{
    readonly CalendarPopupViewModel viewModel;

    public CalendarPopup(string startOrEnd, DateTime minStartDate, DateTime minEndDate, List<DateTime> blackOutDates)
    {
        viewModel = new CalendarPopupViewModel();
        BindingContext = viewModel;
        InitializeComponent();

        SelectDateLabel.Text = startOrEnd == "Start" ? "Select Start Date" : "Select End Date";

        // Populate the dates that can be picked
        PopulateDates(startOrEnd == "Start" ? minStartDate : minEndDate, blackOutDates);
    }

    /// <summary>
    /// This method fills the dates section with the next 20 business days from the first date on,
    /// skipping weekends and the blackout dates
    /// </summary>
    public void PopulateDates(DateTime firstDate, List<DateTime> blackOutDates)
    {
        var culture = CultureInfo.CreateSpecificCulture("en-US");
        DateTime date = firstDate.Date;
        int count = 0;
        while (count < 20)
        {
            if (date.DayOfWeek != DayOfWeek.Saturday && date.DayOfWeek != DayOfWeek.Sunday && (blackOutDates == null || !blackOutDates.Contains(date)))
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
                count++;
            }
            date = date.AddDays(1);
        }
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
