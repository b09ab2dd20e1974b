/*
 * Builds a page bound to a view model that receives the page's navigation object, applies the iOS
 * safe area, and goes back one Shell level on a back tap.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Controls.PlatformConfiguration;
using Microsoft.Maui.Controls.PlatformConfiguration.iOSSpecific;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Converters;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Graphics.Text;
using Microsoft.Maui.Layouts;
namespace IxbeVan.Views.Misc;
public partial class AccountSecurityPage : ContentPage
{
	public AccountSecurityPage()
	{
		var VM = new ViewModels.Misc.AccountSecurityViewModel(Navigation);

		// Setting the binding context before InitializeComponent lets XAML bindings resolve
		// against the view model as soon as elements are created.
		BindingContext = VM;

		InitializeComponent();

        Init();
    }

    public void Init()
    {

		//do not remove this will fix the top bar intefearing with the status bar.
		this.On<iOS>().SetUseSafeArea(true);

    }

    private async void TapGestureRecognizer_BackToAccount(object sender, EventArgs e)
    {
		// ".." pops one level off the current Shell route.
		await Shell.Current.GoToAsync("..");
    }

}
