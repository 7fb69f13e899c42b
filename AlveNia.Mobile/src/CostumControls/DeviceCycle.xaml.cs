/*
 * Once loaded, the layout builds hour labels from the bindable CyclePerSecond value, gives the
 * same array to both LeftLine and RightLine, and sizes TimeslotsCollectionView from that same
 * value. TimeslotList is a bindable collection for XAML binding.
 */
using CommunityToolkit.Maui.Views;
using System.Collections.ObjectModel;
using AlveNia.Mobile.Model;

namespace AlveNia.Mobile.CostumControls;

public partial class DeviceCycle : StackLayout
{
    public static readonly BindableProperty TimeslotListProperty =
        BindableProperty.Create(nameof(TimeslotList), typeof(ObservableCollection<DeviceItem>), typeof(DeviceCycle), null);
   
    public static readonly BindableProperty CyclePerSecondProperty =
            BindableProperty.Create(nameof(CyclePerSecond), typeof(int), typeof(DeviceCycle), null);

    public string[] TimelineGraduation   // I used string so that 11:00 etc is supported
    {
        get; set;
    }


    public DeviceCycle()
	{
		InitializeComponent();
        // The work waits for Loaded rather than running in the constructor, so it reads
        // CyclePerSecond after bound values are applied.
        Loaded += Onloading;
    }

    private void Onloading(object sender, EventArgs e)
    {
        FillDevisionList(CyclePerSecond);

        LeftLine.ItemsSource = TimelineGraduation;
        RightLine.ItemsSource = TimelineGraduation;

        // Integer division gives one height unit per minute: 86400 gives 1440, and anything under
        // 60 gives 0.
        TimeslotsCollectionView.HeightRequest =CyclePerSecond /60;
        
    }

    // Divide cycle by 3600 of target hour
    public void FillDevisionList(int cyclePerSecond)
    {

        // Integer division drops partial hours: 86400 gives 24 labels "00" to "23", 5400 gives
        // only "00", and under 3600 gives an empty array.
        int hour = cyclePerSecond / 3600;
        TimelineGraduation = new string[hour];

        for (int i = 0; i < hour; i++)
        {

            // Single digits get a leading zero so every label is two characters wide.
            if (i < 10)
            {
                TimelineGraduation[i] = $"0{i}";
                continue;
            }
            TimelineGraduation[i] = i.ToString();
        }
    }

    public ObservableCollection<DeviceItem> TimeslotList
    {
        get => (ObservableCollection<DeviceItem>)GetValue(TimeslotListProperty);
        set => SetValue(TimeslotListProperty, value);
    }

    public int CyclePerSecond
    {
        get => (int)GetValue(CyclePerSecondProperty);
        set => SetValue(CyclePerSecondProperty, value);
    }
}
