/*
 * Sets a new ForgotViewModel as the binding context before loading the page's XAML.
 */
using IxbeVan.ViewModels.Login;

namespace IxbeVan.Views.Login;

public partial class ForgotPage : ContentPage
{
    public ForgotPage()
	{
        ForgotViewModel viewModel = new ForgotViewModel();
        BindingContext = viewModel;
        InitializeComponent();
    }
}
