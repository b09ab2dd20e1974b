/*
 * Gives each page instance a new NotMemberViewModel as its binding context, set before the XAML
 * layout is built.
 */
using IxbeVan.ViewModels.Login;

namespace IxbeVan.Views.Login;

public partial class NotMemberPage : ContentPage
{
	public NotMemberPage()
	{
            var pageVM = new NotMemberViewModel();
            BindingContext = pageVM;
            InitializeComponent();
        }
}
