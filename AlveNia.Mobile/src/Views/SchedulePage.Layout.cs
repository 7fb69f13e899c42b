/*
 * Builds the schedule page's whole UI in code, with no XAML. A vertical scroll view wraps a
 * horizontal one, which holds a stack of three parts. The first is the timeline: a connection
 * status, 25 hour ticks, 24 hour labels and an axis. The second is a collection of devices bound
 * to DeviceStatusViewModel. The third is a "+" item bound to AddNewDeviceCommand. Colours come
 * from the application's resources.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
using AlveNia.Mobile.Converter;
using AlveNia.Mobile.CostumControls;
using AlveNia.Mobile.Model;
using AlveNia.Mobile.Resources.Languages;
using AlveNia.Mobile.ViewModel;
using DeviceItem = AlveNia.Mobile.CostumControls.DeviceItem;

namespace AlveNia.Mobile.Views
{
    public partial class SchedulePage : ContentPage
    {
        /// <summary>
        /// Builds the timeline in code at 60 units per hour from x=100 (after the 100-wide status
        /// area), so hour 24 sits at 1540; labels start 15 left of each tick to centre.
        /// </summary>
        private void InitializeComponent()
        {
            var isDeviceConnectedToString = new IsDeviceConnectedToString();
            Resources = new ResourceDictionary();
            Resources.Add("IsDeviceConnectedToString", isDeviceConnectedToString);
            FlowDirection = FlowDirection.LeftToRight;
            Title = AppResources.Schedule_Title;

            var backButtonBehavior = new BackButtonBehavior();
            backButtonBehavior.SetBinding(BackButtonBehavior.CommandProperty, nameof(ScheduleViewModel.GoBackCommand));
            Shell.SetBackButtonBehavior(this, backButtonBehavior);

            var scrollView = new ScrollView
            {
                Orientation = ScrollOrientation.Vertical,
                Padding = new Thickness(0d, 10d, 0d, 0d),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = GetColorResource("Primary")
            };

            var horizontalScrollView = new ScrollView
            {
                Orientation = ScrollOrientation.Horizontal
            };

            var connectedStatusStackLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Horizontal,
                Spacing = 10d
            };
            AbsoluteLayout.SetLayoutBounds(connectedStatusStackLayout, new Rect(0d, 0d, 100d, 20d));

            var iconConnectionStatus = new Label
            {
                Text = FontIcon.Router,
                TextColor = Colors.White,
                FontSize = 19d,
                FontFamily = "MaterialIcons-Outlined-Regular"
            };
            connectedStatusStackLayout.Children.Add(iconConnectionStatus);

            var connectionStatusText = new Label
            {
                TextColor = Colors.White,
                FontSize = 19d,
                FontFamily = "MaterialIcons-Outlined-Regular"
            };
            connectionStatusText.SetBinding(Label.TextProperty, new Binding(nameof(ScheduleViewModel.IsDeviceConnected), converter: isDeviceConnectedToString));
            connectedStatusStackLayout.Children.Add(connectionStatusText);

            var timelineLayout = new AbsoluteLayout();
            timelineLayout.Children.Add(connectedStatusStackLayout);

            for (var hour = 0; hour <= 24; hour++)
            {
                var hourTick = CreateLine(0d, 20d, 2d);
                AbsoluteLayout.SetLayoutBounds(hourTick, new Rect(100d + hour * 60d, 0d, 5d, 20d));
                timelineLayout.Children.Add(hourTick);
            }

            for (var hour = 1; hour <= 24; hour++)
            {
                var hourLabel = new Label
                {
                    Text = hour.ToString("00"),
                    FontSize = 12d,
                    TextColor = Colors.White
                };
                AbsoluteLayout.SetLayoutBounds(hourLabel, new Rect(85d + hour * 60d, 0d, 20d, 20d));
                timelineLayout.Children.Add(hourLabel);
            }

            var timeAxis = CreateLine(1440d, 0d, 3d);
            AbsoluteLayout.SetLayoutBounds(timeAxis, new Rect(100d, 20d, 1440d, 10d));
            timelineLayout.Children.Add(timeAxis);

            var scheduleStackLayout = new VerticalStackLayout();
            scheduleStackLayout.Children.Add(timelineLayout);

            var deviceStatusCollectionView = new CollectionView();
            deviceStatusCollectionView.SetBinding(ItemsView.ItemsSourceProperty, nameof(ScheduleViewModel.DeviceStatusViewModel));
            deviceStatusCollectionView.FlowDirection = FlowDirection.LeftToRight;
            deviceStatusCollectionView.ItemTemplate = new DataTemplate(LoadDataTemplate);
            scheduleStackLayout.Children.Add(deviceStatusCollectionView);

            var addDeviceItem = new DeviceItem();
            addDeviceItem.SetValue(DeviceItem.DeviceItemNameProperty, "+");
            addDeviceItem.SetBinding(DeviceItem.AddNewDeviceProperty, nameof(ScheduleViewModel.AddNewDeviceCommand));
            addDeviceItem.SetValue(DeviceItem.IsDevicestatusVisibleProperty, false);
            addDeviceItem.SetValue(DeviceItem.IsLineVisibleProperty, false);
            addDeviceItem.SetValue(DeviceItem.IsDurationVisibleProperty, false);
            addDeviceItem.SetValue(DeviceItem.DeviceLabelSizeProperty, 25);
            scheduleStackLayout.Children.Add(addDeviceItem);

            var iconLabel = new Label
            {
                FontSize = 25d,
                FontFamily = "MaterialIcons-Outlined-Regular",
                TextColor = GetColorResource("Tertiary")
            };
            scheduleStackLayout.Children.Add(iconLabel);

            horizontalScrollView.Content = scheduleStackLayout;
            scrollView.Content = horizontalScrollView;
            Content = scrollView;
        }

        /// <summary>
        /// One device of ScheduleViewModel.DeviceStatusViewModel.
        /// </summary>
        private object LoadDataTemplate()
        {
            var item = new DeviceItem();
            // These paths resolve against the element the CollectionView hands to each item, not
            // against the page's view model.
            item.SetBinding(DeviceItem.DeviceItemNameProperty, nameof(DeviceStatusViewModel.DeviceName));
            item.SetBinding(DeviceItem.BatteryLevelProperty, nameof(DeviceStatusViewModel.BatteryLevel));
            item.SetBinding(DeviceItem.SignalProperty, nameof(DeviceStatusViewModel.SignalQuality));
            return item;
        }

        /// <summary>
        /// Lines start at the origin; the caller's layout bounds place them.
        /// </summary>
        private static Line CreateLine(double x2, double y2, double strokeThickness)
        {
            // CreateLine(0, 20, 2) gives a vertical hour tick, and CreateLine(1440, 0, 3) gives
            // the 24-hour axis.
            return new Line
            {
                X1 = 0d,
                Y1 = 0d,
                X2 = x2,
                Y2 = y2,
                Stroke = Brush.Gray,
                StrokeLineCap = PenLineCap.Round,
                StrokeThickness = strokeThickness
            };
        }

        private static Color GetColorResource(string key)
        {
            // Throws if the key is absent or not a Color.
            return (Color)Application.Current.Resources[key];
        }
    }
}
