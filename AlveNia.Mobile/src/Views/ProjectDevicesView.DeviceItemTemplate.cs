/*
 * Builds the content of one device row, a DeviceItem whose properties are bound to the list
 * element's Device and its State. ProjectDevicesView's constructor puts this content inside the
 * swipe view made by the XAML template.
 */
using CommunityToolkit.Maui.Markup;
using CommunityToolkit.Maui.Views;
using CommunityToolkit.Mvvm.DependencyInjection;
using AlveNia.Mobile.CostumControls;
using AlveNia.Mobile.ViewModel;
using System;

namespace AlveNia.Mobile.Views;

public partial class ProjectDevicesView : ContentPage, ISharedView
{
	private static DataTemplate CreateDeviceItemTemplate()
	{
		return new DataTemplate(() =>
		{
			var item = new DeviceItem();
			// Binds the DeviceItem's own context to the list element, so the paths below resolve
			// against that element.
			item.SetBinding(BindableObject.BindingContextProperty, new Binding("."));
			item.SetBinding(DeviceItem.DeviceItemNameProperty, new Binding("Device.Name"));
			item.SetBinding(DeviceItem.DeviceIdProperty, new Binding("Device.Id"));
			item.SetBinding(DeviceItem.DeviceTypeProperty, new Binding("Device.Type"));
			item.SetBinding(DeviceItem.HasUpstreamLinkProperty, new Binding("Device.HasUpstreamLink"));
			item.SetBinding(DeviceItem.UpdateStatusProperty, new Binding("Device.State.UpdateStatus"));
			item.SetBinding(DeviceItem.IsConnectedProperty, new Binding("Device.State.IsConnected"));
			item.SetBinding(DeviceItem.BatteryLevelProperty, new Binding("Device.State.BatteryLevel"));
			item.SetBinding(DeviceItem.ShowBatteryLevelProperty, new Binding("Device.State.ShowBattery"));
			item.SetBinding(DeviceItem.SignalProperty, new Binding("Device.State.SignalQuality"));
			item.SetBinding(DeviceItem.ShowSignalLevelProperty, new Binding("Device.State.ShowSignal"));
			item.SetBinding(DeviceItem.ActuatorPositionProperty, new Binding("Device.State.ActuatorPosition"));
			item.SetBinding(DeviceItem.NextActiveTimeslotProperty, new Binding("Device.NextActiveTimeslot"));
			// Reads the actuator position of the linked upstream device, not of this device.
			item.SetBinding(DeviceItem.LinkedPumpStateProperty, new Binding("Device.UpstreamDevice.State.ActuatorPosition"));
			item.SetBinding(DeviceItem.FlowStateProperty, new Binding("Device.State.FlowState"));
			// The row's context is a list element, so the command is taken from the ancestor whose
			// binding context is the ProjectDevicesViewModel.
			item.SetBinding(DeviceItem.ViewDeviceDetailsProperty, new Binding(
				nameof(ProjectDevicesViewModel.NavigateToDetailsCommand),
				source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(ProjectDevicesViewModel))));
			return item;
		});
	}
}
