/*
 * Registers the routes of the pages that are pushed on top of the shell's tabs, so that
 * Shell.Current.GoToAsync with one of these names opens its page. The strings must match the ones
 * callers pass, such as those in MiscPage and HomePage.
 */
using IxbeVan.Views.Home;
using IxbeVan.Views.MailService;
using IxbeVan.Views.Misc;
using IxbeVan.Views.Scans;

namespace IxbeVan;

public partial class AppShell : Shell
{
    public AppShell()
    {
        InitializeComponent();

        // The pages reached with Shell.Current.GoToAsync(route)
        Routing.RegisterRoute("CardPage", typeof(CardPage));
        Routing.RegisterRoute("MMSInstructionsPage", typeof(MMSInstructionsPage));
        Routing.RegisterRoute("MailHistoryPage", typeof(MailHistoryPage));
        Routing.RegisterRoute("MailScansPage", typeof(MailScansPage));
        Routing.RegisterRoute("ArchivePage", typeof(ArchivePage));
        Routing.RegisterRoute("UpdatePage", typeof(UpdatePage));
        Routing.RegisterRoute("AccountSecurityPage", typeof(AccountSecurityPage));
        Routing.RegisterRoute("ContactUsPage", typeof(ContactUsPage));
        Routing.RegisterRoute("NotificationCenterPage", typeof(NotificationCenterPage));
        Routing.RegisterRoute("NotificationPreferencesPage", typeof(NotificationPreferencesPage));
    }
}
