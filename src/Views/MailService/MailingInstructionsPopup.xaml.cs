/*
 * Builds the mailing-instructions popup's content in code, not in markup. The constructor loads
 * the XAML and then passes its arguments to PopulateMailings. That method appends labels to the
 * named stack layout: first a block for the current instruction, then one block per future
 * instruction. Each block is a bold heading followed by the name, three address lines, start and
 * end dates, and frequency. The back button's handler closes the popup.
 */
using IxbeVan.Models;

namespace IxbeVan.Views.MailService;

public partial class MailingInstructionsPopup : CommunityToolkit.Maui.Views.Popup
{
    public MailingInstructionsPopup(string MailToName,MailingInstruction MailTo,List<MailingInstruction> FutureMailings)
	{
		// Must run first, because it creates MailingInstructionsStackLayout from the XAML, and
		// PopulateMailings writes into that layout.
		InitializeComponent();
        PopulateMailings(MailToName,MailTo, FutureMailings);
	}

    /// <summary>
    /// Only appends and never clears, so calling it again on the same popup adds a second copy of
    /// every block below the first.
    /// </summary>
    public void PopulateMailings(string MailToName, MailingInstruction MailTo, List<MailingInstruction> FutureMailings)
    {
        // Margins are left, top, right, bottom. Detail lines use a top margin of -2 to sit tighter
        // under the line above. Each block's last label has a bottom margin of 10 to separate it
        // from the next block.
        Label NameLabel = new Label()
        {
            Text = "Mail To:",
            FontSize = 18,
            Margin = new Thickness(20, 10, 0, 0),
            FontAttributes = FontAttributes.Bold,

        };
        Label ToLabelName = new Label()
        {
            Text = MailToName,
            FontSize = 18,
            Margin = new Thickness(20, -2, 0, 0)
        };
        Label ToLabelAddress1 = new Label()
        {
            Text = MailTo.address1,
            FontSize = 18,
            Margin = new Thickness(20, -2, 0, 0)
        };
        Label ToLabelAddress2 = new Label()
        {
            Text = MailTo.address2,
            FontSize = 18,
            Margin = new Thickness(20, -2, 0, 0)
        };
        Label ToLabelAddress3 = new Label()
        {
            Text = MailTo.address3,
            FontSize = 18,
            Margin = new Thickness(20, -2, 0, 0)
        };
        // A null date concatenates as an empty string, which leaves only the "Start Date: "
        // prefix.
        Label ToLabelStartDate = new Label()
        {
            Text = "Start Date: "+ MailTo.startdate,
            FontSize = 18,
            Margin = new Thickness(20, -2, 0, 0)
        };
        Label ToLabelEnd = new Label()
        {
            Text = "End Date: " + MailTo.enddate,
            FontSize = 18,
            Margin = new Thickness(20, -2, 0, 0)
        };
        Label ToLabelFreq = new Label()
        {
            Text = "Mailing Frequency: " + MailTo.mailfrequency,
            FontSize = 18,
            Margin = new Thickness(20, -2, 0, 10)
        };

        // Children stack in the order they are added, so this order is the on-screen order.
        MailingInstructionsStackLayout.Children.Add(NameLabel);
        MailingInstructionsStackLayout.Children.Add(ToLabelName);
        MailingInstructionsStackLayout.Children.Add(ToLabelAddress1);
        MailingInstructionsStackLayout.Children.Add(ToLabelAddress2);
        MailingInstructionsStackLayout.Children.Add(ToLabelAddress3);
        MailingInstructionsStackLayout.Children.Add(ToLabelStartDate);
        MailingInstructionsStackLayout.Children.Add(ToLabelEnd);
        MailingInstructionsStackLayout.Children.Add(ToLabelFreq);

        // FutureMailings must hold at least one entry, or the indexing throws. Only the first
        // entry is tested: if its address1 is exactly empty, no future block appears even when
        // later entries have addresses. A null address1 counts as present.
        if (FutureMailings[0].address1 != "")
        {
            foreach (var FutureMail in FutureMailings)
            {
                // The heading is created inside the loop, so it repeats above each future entry;
                // for example, two entries show it twice.
                Label FutureLabel = new Label()
                {
                    Text = "Future Mailing Instructions:",
                    FontSize = 18,
                    Margin = new Thickness(20, 0, 0, 0),
                    FontAttributes = FontAttributes.Bold,

                };
                // Reuses MailToName for every future entry, so each block's name line is
                // identical.
                Label FutureLabelName = new Label()
                {
                    Text = MailToName,
                    FontSize = 18,
                    Margin = new Thickness(20, -2, 0, 0)
                };
                Label FutureLabelAddress1 = new Label()
                {
                    Text = FutureMail.address1,
                    FontSize = 18,
                    Margin = new Thickness(20, -2, 0, 0)
                };
                Label FutureLabelAddress2 = new Label()
                {
                    Text = FutureMail.address2,
                    FontSize = 18,
                    Margin = new Thickness(20, -2, 0, 0)
                };
                Label FutureLabelAddress3 = new Label()
                {
                    Text = FutureMail.address3,
                    FontSize = 18,
                    Margin = new Thickness(20, -2, 0, 0)
                };
                // Unlike the other detail lines, this one has a top margin of 0, so it sits
                // slightly lower than the start-date line in the current block.
                Label FutureLabelStartDate = new Label()
                {
                    Text = "Start Date: " + FutureMail.startdate,
                    FontSize = 18,
                    Margin = new Thickness(20, 0, 0, 0)
                };
                Label FutureLabelEnd = new Label()
                {
                    Text = "End Date: " + FutureMail.enddate,
                    FontSize = 18,
                    Margin = new Thickness(20, -2, 0, 0)
                };
                Label FutureLabelFreq = new Label()
                {
                    Text = "Mailing Frequency: " + FutureMail.mailfrequency,
                    FontSize = 18,
                    Margin = new Thickness(20, -2, 0, 10)
                };

                MailingInstructionsStackLayout.Children.Add(FutureLabel);
                MailingInstructionsStackLayout.Children.Add(FutureLabelName);
                MailingInstructionsStackLayout.Children.Add(FutureLabelAddress1);
                MailingInstructionsStackLayout.Children.Add(FutureLabelAddress2);
                MailingInstructionsStackLayout.Children.Add(FutureLabelAddress3);
                MailingInstructionsStackLayout.Children.Add(FutureLabelStartDate);
                MailingInstructionsStackLayout.Children.Add(FutureLabelEnd);
                MailingInstructionsStackLayout.Children.Add(FutureLabelFreq);

            }
        }
    }
    void BackButton_Clicked(System.Object sender, System.EventArgs e)
    {
        // Called with no argument, so a caller awaiting the popup's result receives null.
        Close();
    }
}
