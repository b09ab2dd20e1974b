/*
 * Page whose bindings come from a NewMemberExtViewModel created in its constructor.
 */
using IxbeVan.ViewModels.Login;

namespace IxbeVan.Views.Login;

public partial class NewMemberExtPage : ContentPage
{
    public NewMemberExtPage()
    {
        var pageVM = new NewMemberExtViewModel();
        BindingContext = pageVM;
        InitializeComponent();
    }
}
