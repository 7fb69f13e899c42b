/*
 * Confirmation popup that shows a caller-supplied message and closes with the string result "yes"
 * or "no", depending on which button was pressed.
 */
using CommunityToolkit.Maui.Views;
using AlveNia.Mobile.Resources.Languages;

namespace AlveNia.Mobile.Components;

public partial class DeleteProjectPopup : Popup
{
    public DeleteProjectPopup(string message)
	{
		InitializeComponent();
		MessageLabel.Text = message;
	}

    void Yes_Button_Clicked(System.Object sender, System.EventArgs e)
    {
        Close("yes");
    }

    void No_Button_Clicked(System.Object sender, System.EventArgs e)
    {
        Close("no");
    }
}
