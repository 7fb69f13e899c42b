/*
 * Offers an update-or-delete choice and dismisses itself, returning the chosen action's string as
 * the popup result.
 */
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

    private void Update_Button_Clicked(object sender, EventArgs e)
    {
        // Close ends the popup and hands this string back as its result.
        Close("Update");
    }

    private void Delete_Button_Clicked(object sender, EventArgs e)
    {
        Close("Delete");
    }
}
