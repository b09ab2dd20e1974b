/*
 * Gives each page instance a new NewMemberViewModel as its binding context, set before the XAML
 * layout is built.
 */
using IxbeVan.ViewModels.Login;

namespace IxbeVan.Views.Login;

public partial class NewMemberPage : ContentPage
{
	public NewMemberPage()
	{
            var pageVM = new NewMemberViewModel();
            BindingContext = pageVM;
            InitializeComponent();
        }
    }
