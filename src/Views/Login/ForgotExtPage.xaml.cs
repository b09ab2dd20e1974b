namespace IxbeVan.Views.Login;

public partial class ForgotExtPage : ContentPage
{
    public ForgotExtPage()
	{
        InitializeComponent();
    }

    // BackToLoginBtn.Clicked event is used to route back to Login page
    private void BackToLoginBtn_Clicked(object sender, EventArgs e)
    {
        // Replaces the first window's root page, so no back navigation remains.
        Application.Current.Windows[0].Page = new LoginPage();
    }
}
