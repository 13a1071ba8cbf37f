/*
 * Popup page with two password fields that start masked; separate handlers flip each field's
 * masking so the user can reveal or hide its text.
 */
using System;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Enums;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObriMex.Pages.PopUps;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class ResetPassword : PopupPage
{
    public ResetPassword()
    {
        InitializeComponent();
        // Set after InitializeComponent, which creates these entries.
        passwordEntry.IsPassword = true;
        passwordConfirmEntry.IsPassword = true;
    }

    /// <summary>
    /// Each call flips the mask, so the first reveals the text and the next hides it.
    /// </summary>
    public void ShowPass(object sender, EventArgs args)
    {
        passwordEntry.IsPassword = !passwordEntry.IsPassword;
    }

    public void ShowConfirmPass(object sender, EventArgs args)
    {
        passwordConfirmEntry.IsPassword = !passwordConfirmEntry.IsPassword;
    }
}
