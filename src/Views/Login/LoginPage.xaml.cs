/*
 * Login page whose bindings come from a LoginViewModel it creates itself.
 */
using IxbeVan.ViewModels.Login;

namespace IxbeVan.Views.Login;

public partial class LoginPage : ContentPage
{
    public LoginPage()
    {
        var pageVM = new LoginViewModel();
        BindingContext = pageVM;
        InitializeComponent();
    }
}
