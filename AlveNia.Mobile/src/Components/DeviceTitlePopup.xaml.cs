/*
 * Edits a device's name and repeater flag in a popup and closes it with an EditPopupResponse on
 * save or delete, or with null on cancel. Save needs a name of at least two characters, while
 * typing only enables Save once the text is non-empty.
 */
using System;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using AlveNia.Mobile.Model;
namespace AlveNia.Mobile.Components;

public partial class DeviceTitlePopup : Popup
{
    /// <summary>
    /// Keeps the name passed to the constructor; edits in the text field do not change it.
    /// </summary>
    public string InitName;
    
    public DeviceTitlePopup(string deviceName, bool isRepeater = false)
    {
        InitializeComponent();

        InitName = deviceName;
        CheckBox.IsChecked = isRepeater;

        // A null name hides Cancel, while an empty name keeps it visible; both leave the text
        // field unset.
        if (deviceName == null)
        {
            Cancel_Button.IsVisible = false;
        }

        if (!string.IsNullOrEmpty(deviceName))
        {
            DeviceName.Text = deviceName;
        }

        ErrorHint.IsVisible = false;
        NameBorder.Stroke = Colors.Gray;
    }

    public bool IsCancelBtnVisible { set; get; }

    private void OnSaveButtonClicked(object sender, EventArgs e)
    {
        // Typing "A" enables Save, but saving it stops here, showing the hint and a red border and
        // keeping the popup open.
        if (DeviceName.Text.Length < 2)
        {
            ErrorHint.IsVisible = true;
            NameBorder.Stroke = Colors.Red;
            return;
        }

        EditPopupResponse res = new()
        {
            DeviceName = DeviceName.Text,
            DeviceCycle = 1,
            IsRepeater = CheckBox.IsChecked,
            IsDeleted = false
        };
        Close(res);
    }

    private void OnDeleteButtonClicked(object sender, EventArgs e)
    {
        // Only IsDeleted is set, so the other fields keep their defaults.
        EditPopupResponse res = new EditPopupResponse
        {
            IsDeleted = true
        };
        Close(res);
    }

    private void DeviceName_TextChanged(object sender, TextChangedEventArgs e)
    {
        // A length is never negative, so these two cases cover every value.
        switch (DeviceName.Text.Length)
        {
            case > 0:
                Save_Button.IsEnabled = true;
                break;
            case 0:
                Save_Button.IsEnabled = false;
                break;
        }
    }
    
    private void OnCancelButtonClicked(object sender, EventArgs e)
    {
        Close(null);
    }
}
