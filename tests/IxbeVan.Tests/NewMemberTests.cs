/*
 * Exercises the new-member sign-up: an intro page leads to the set-up form. The form checks its
 * entries, asks the server about the number given, and confirms the email on file before creating
 * the account. SetUp fills and submits the form, and ButtonBack checks the form is usable again
 * after a refusal.
 */
using IxbeVan.Views.Login;
using OneSignalSDK.DotNet;
using Xunit;

namespace IxbeVan.Tests;

public class NewMemberTests : AppTest
{
    /// <summary>
    /// Types all six entries on each call. skp and pmb default to empty because either number alone
    /// is enough.
    /// </summary>
    void SetUp(string user, string password, string confirm, string word, string skp = "", string pmb = "")
    {
        Phone.Type("UsernameEntry", user);
        Phone.Type("PasswordEntry", password);
        Phone.Type("ConfirmPasswordEntry", confirm);
        Phone.Type("EscapeesEntry", word);
        Phone.Type("SKPNumberEntry", skp);
        Phone.Type("PMBNumberEntry", pmb);
        Phone.Tap("SetUpBtn");
    }

    /// <summary>
    /// After any refusal the app must stay on the form with the button restored and no spinner
    /// left.
    /// </summary>
    void ButtonBack()
    {
        Assert.IsType<NewMemberExtPage>(Phone.Page);
        Assert.Contains("Button#SetUpBtn: [Set Up]", Screen);
        Assert.DoesNotContain("Spinner", Screen);
    }

    [Fact]
    public void NewMemberSetsUpAnAccountAndLogsIn()
    {
        Phone.Tap("NewMemberLabel");
        Phone.Tap("SetUpBtnLabel");
        SetUp("newbie", "Newbie2026", "Newbie2026", "escapees", skp: "345678");
        // The spinner runs while the server is asked, before its confirm dialog appears.
        Assert.Contains("Spinner#SetUpActivityIndicator", Screen);
        // The dialog shows the email the server holds for that number, and only Create Account
        // creates it.
        Alert("Create Online Account", "\n\nnewbie@example.com\n\n", "Create Account");
        Alert("Account Created", "has been created");
        Assert.IsType<LoginPage>(Phone.Page);
        LogIn("newbie", "Newbie2026");
        Assert.Contains("[Home]", Screen);
        // Logging in sets the push external id to the member's SKP number.
        Assert.Equal("345678", OneSignal.User.ExternalId);
    }

    // the checks run in order and the last failing one is shown
    [Fact]
    public void SetUpChecksTheEntries()
    {
        Phone.Tap("NewMemberLabel");
        // Connectivity is checked both on leaving the intro page and on submitting the form.
        Phone.Online = false;
        Phone.Tap("SetUpBtnLabel");
        Alert("No Internet");
        Assert.IsType<NewMemberPage>(Phone.Page);
        Phone.Online = true;
        Phone.Tap("SetUpBtnLabel");
        Phone.Online = false;
        SetUp("newbie", "Newbie2026", "Newbie2026", "escapees", skp: "345678");
        Alert("No Internet");
        Phone.Online = true;
        // The fourth case leaves username and password empty yet shows the captcha error. The
        // sixth passes "EscaPees", so letter case does not matter in the word. In the third, "x5"
        // wins over "12a" as the later check.
        foreach (var (fields, message) in new[]
        {
            (new[] { "", "", "", "", "", "" }, "A SKP Number or PMB Number is required to proceed."),
            (new[] { "", "", "", "", "12a", "" }, "SKP number must be numeric."),
            (new[] { "", "", "", "", "12a", "x5" }, "PMB number must be numeric."),
            (new[] { "", "", "", "escape", "345678", "" }, "Captcha Error: Please type in the word from the graphic."),
            (new[] { "newb", "Newbie2026", "Newbie2026", "escapees", "345678", "" }, "Minimum username length is 5 characters."),
            (new[] { "newbie", "Newbie", "Newbie", "EscaPees", "", "5555" }, "Minimum password length is 8 characters."),
            (new[] { "newbie", "Newbie2026", "Newbie2025", "escapees", "345678", "" }, "Passwords do not match."),
        })
        {
            SetUp(fields[0], fields[1], fields[2], fields[3], fields[4], fields[5]);
            Alert("Problem Message", message);
            ButtonBack();
        }
        // No refused try gave a username to the member with that SKP number.
        Assert.Null(Club.Members.Single(m => m.Skp == "345678").Username);
        Phone.Tap("BackToLoginBtn");
        Assert.IsType<LoginPage>(Phone.Page);
    }

    [Fact]
    public void SetUpShowsTheServersAnswer()
    {
        Phone.Tap("NewMemberLabel");
        Phone.Tap("SetUpBtnLabel");
        // These answers come from the server: 9999 names no member, and the next username is
        // already in use.
        SetUp("newbie", "Newbie2026", "Newbie2026", "escapees", pmb: "9999");
        Alert("Message", "No Mail Service member was found with PMB number 9999.");
        ButtonBack();
        SetUp("rvtraveler", "Newbie2026", "Newbie2026", "escapees", pmb: "5555");
        Alert("Message", "The username rvtraveler is already taken.");
        ButtonBack();
        SetUp("newbie", "Newbie2026", "Newbie2026", "escapees", pmb: "5555");
        // Cancel in the dialog returns to the form and creates nothing.
        Alert("Create Online Account", "newbie@example.com", "Cancel");
        ButtonBack();
        Assert.Null(Club.Members.Single(m => m.Skp == "345678").Username);

        // the account is created for the member the PMB number names
        SetUp("newbie", "Newbie2026", "Newbie2026", "escapees", pmb: "5555");
        Alert("Create Online Account", "newbie@example.com", "Create Account");
        Alert("Account Created", "has been created");
        Assert.Equal("newbie", Club.Members.Single(m => m.Mms?.Number == "5555").Username);
    }
}
