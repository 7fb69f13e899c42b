using CommunityToolkit.Maui.Markup;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.Controls;
using System;

namespace AlveNia.Mobile.Components;
public partial class DeleteUpdateDevicePopup : Popup
{
	public DeleteUpdateDevicePopup()
	{
		InitializeComponent();
	}

    /// <summary>
    /// Wired to the Update button in the XAML; closing returns the exact string "Update" to the
    /// awaiting caller.
    /// </summary>
    private void Button_Clicked(object sender, EventArgs e)
    {
        var result = "Update";
        Close(result);
    }

    private void Button_Clicked_1(object sender, EventArgs e)
    {
        var result = "Delete";
        Close(result);
    }
}
