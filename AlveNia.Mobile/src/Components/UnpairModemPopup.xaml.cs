/*
 * Asks for a yes-or-no confirmation and closes with lowercase "yes" or "no" as the popup result.
 */
using CommunityToolkit.Maui.Views;
using System;

namespace AlveNia.Mobile.Components;

public partial class UnpairModemPopup : Popup
{
	public UnpairModemPopup()
	{
		InitializeComponent();
    }

    private void Yes_Button_Clicked(object sender, EventArgs e)
    {
        Close("yes");
    }

    private void No_Button_Clicked(object sender, EventArgs e)
    {
        Close("no");
    }
}
