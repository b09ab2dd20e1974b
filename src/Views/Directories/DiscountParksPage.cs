/*
 * Event handlers of the discount parks page: going back, opening the external link only when
 * online, radio buttons that show and hide parts of the search form, and trimming of the keyword
 * entry.
 */
namespace IxbeVan.Views.Directories;

public partial class DiscountParksPage
{
    private async void BackToDirectoriesTap_Tapped(object sender, TappedEventArgs e)
    {
        await Shell.Current.GoToAsync("..");
    }

    private async void LearnMoreTap_Tapped(object sender, TappedEventArgs e)
    {
        if (Connectivity.NetworkAccess != NetworkAccess.Internet)
        {
            await Application.Current.Windows[0].Page.DisplayAlert("No Internet", "You need internet access to use this feature.", "OK");
            return;
        }

        await Browser.OpenAsync("https://club.example/discount-parks/", BrowserLaunchMode.SystemPreferred);
    }

    private void RadioButton_CheckedChanged(object sender, CheckedChangedEventArgs e)
    {
        // Only the radio button that became checked sets the search form
        if (!e.Value || SearchButton == null)
            return;

        var radio = (RadioButton)sender;
        // Keyword with state enables the keyword box and shows the states. Keyword without state
        // only enables the box, by state only shows the states, and near me swaps the search
        // button for the near-me one.
        bool byKeyword = radio == byKeywordWithStateRadio || radio == byKeywordNoStateRadio;
        bool withState = radio == byStateRadio || radio == byKeywordWithStateRadio;
        bool nearMe = radio == byParksNearMeRadio;

        SearchKeywordEntry.IsEnabled = byKeyword;
        StateStackLayout.IsVisible = withState;
        SearchButton.IsVisible = !nearMe;
        SearchNearMeButton.IsVisible = nearMe;
    }

    private void SearchKeywordEntry_Unfocused(object sender, FocusEventArgs e)
    {
        if (SearchKeywordEntry.Text != null)
            SearchKeywordEntry.Text = SearchKeywordEntry.Text.Trim();
    }
}
