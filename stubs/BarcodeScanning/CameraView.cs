// Stands in for BarcodeScanning.Native.Maui's camera view: there is no camera, so Detect(code) plays its part.
using System.Windows.Input;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Hosting;

namespace BarcodeScanning;

public static class AppBuilderExtensions
{
    public static MauiAppBuilder UseBarcodeScanning(this MauiAppBuilder builder) => builder;
}

public class CameraView : View
{
    public static readonly BindableProperty CameraEnabledProperty =
        BindableProperty.Create(nameof(CameraEnabled), typeof(bool), typeof(CameraView), false);

    public static readonly BindableProperty OnDetectionFinishedCommandProperty =
        BindableProperty.Create(nameof(OnDetectionFinishedCommand), typeof(ICommand), typeof(CameraView));

    public bool CameraEnabled
    {
        get => (bool)GetValue(CameraEnabledProperty);
        set => SetValue(CameraEnabledProperty, value);
    }

    public ICommand? OnDetectionFinishedCommand
    {
        get => (ICommand?)GetValue(OnDetectionFinishedCommandProperty);
        set => SetValue(OnDetectionFinishedCommandProperty, value);
    }

    /// <summary>Reports a detected code, with the code as the command's parameter. A disabled camera sees nothing: returns false.</summary>
    public bool Detect(string code)
    {
        if (!CameraEnabled) return false;
        if (OnDetectionFinishedCommand?.CanExecute(code) == true)
            OnDetectionFinishedCommand.Execute(code);
        return true;
    }
}
