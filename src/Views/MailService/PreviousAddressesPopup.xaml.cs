/*
 * Builds a popup that lists a member's previous mailing addresses, each shown as the member's
 * name, three address lines and a button. The constructor loads the XAML and then adds these views
 * to the stack layout in list order. Each button carries its address's position in the list as a
 * string. Clicking any button closes the popup with that string as its result, so the caller can
 * pick the matching entry from the list it passed in. An empty list leaves the stack empty.
 */
using CommunityToolkit.Maui.Views;
using IxbeVan.Models;
using MonkeyCache.FileStore;
using System.Drawing;
using Color = Microsoft.Maui.Graphics.Color;

namespace IxbeVan.Views.MailService;

public partial class PreviousAddressesPopup : Popup
{
    public PreviousAddressesPopup(string MailToName, List<PreviousAddress> listPreviousAddresses)
    {
        // InitializeComponent has to run first so that AddressesStackLayout exists before
        // PopulateAddresses adds views to it.
        InitializeComponent();

        // Populate the mail address section
        PopulateAddresses(MailToName, listPreviousAddresses);
    }

    /// <summary>
    /// This method populates the mails address section
    /// </summary>
    /// <param name="MailToName">It's the mail to full name of the member</param>
    /// <param name="listPreviousAddresses">It contains list of previous addresses of member</param>
    public void PopulateAddresses(string MailToName, List<PreviousAddress> listPreviousAddresses)
    {
        // count tracks the position of the current address, so the first button gets "0", the
        // second gets "1", and so on.
        int count = 0;
        foreach (var address in listPreviousAddresses)
        {
            var mailToNameLabel = new Label
            {
                Text = MailToName,
                FontSize = 18,
                Margin = new Thickness(20, 10, 0, 0)
            };

            // The negative top margin of -2 pulls each address line up close to the line above it.
            var addressLine1Label = new Label
            {
                Text = address.address1,
                FontSize = 18,
                Margin = new Thickness(20, -2, 0, 0)
            };

            var addressLine2Label = new Label
            {
                Text = address.address2,
                FontSize = 18,
                Margin = new Thickness(20, -2, 0, 0)
            };

            var addressLine3Label = new Label
            {
                Text = address.address3,
                FontSize = 18,
                Margin = new Thickness(20, -2, 0, 0)
            };

            // Create Use This Address Button
            var addressButton = new Button
            {
                Text = "Use This Address",
                TextColor = Colors.White,
                BackgroundColor = Microsoft.Maui.Graphics.Color.FromArgb("#354e5c"),
                FontAttributes = FontAttributes.Bold,
                FontSize = 18,
                Margin = new Thickness(20, 0, 20, 10),
                CornerRadius = 5,
                CommandParameter = count.ToString()
            };
            // Every button shares this one handler, and only its CommandParameter tells the
            // buttons apart.
            addressButton.Clicked += (AddressButton_Clicked);

            // Add views to the StackLayout
            AddressesStackLayout.Children.Add(mailToNameLabel);
            AddressesStackLayout.Children.Add(addressLine1Label);
            AddressesStackLayout.Children.Add(addressLine2Label);
            AddressesStackLayout.Children.Add(addressLine3Label);
            AddressesStackLayout.Children.Add(addressButton);

            // Update the count
            count++;
        }
    }

    private async void AddressButton_Clicked(object sender, EventArgs e)
    {
        // Retrieve the index from the CommandParameter
        var index = ((Button)sender).CommandParameter.ToString();
        // CloseAsync hands the index string back to the code awaiting the popup; for the third
        // address this is "2".
        await this.CloseAsync(index);
    }
}
