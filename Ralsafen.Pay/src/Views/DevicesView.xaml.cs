using System.Windows.Controls;
using CommunityToolkit.Mvvm.DependencyInjection;
using Ralsafen.Pay.ViewModels;
using Ralsafen.Payment.Core.Application.Context;
using Ralsafen.Payment.Data.Entities;

namespace Ralsafen.Pay.Views;

/// <summary>
/// The device list and the editor of the selected device; a saved device tells the context that
/// there are devices and that one was saved.
/// </summary>
public partial class DevicesView : Page
{
    private readonly DevicesViewModel _viewModel;

    public DevicesView()
    {
        InitializeComponent();
        DataContext = _viewModel = Ioc.Default.GetRequiredService<DevicesViewModel>();
        var context = Ioc.Default.GetRequiredService<ApplicationContext>();
        _viewModel.Saved += (_, e) =>
        {
            context.SetHasDevices(e.Count > 0);
            context.OnDeviceSaved();
        };
        Loaded += (_, _) => _viewModel.InitCommand.Execute(null);
    }

    private void DeviceList_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (DeviceList.SelectedItem is Device device && device != _viewModel.Selected)
        {
            _viewModel.Selected = device;
            _viewModel.SelectCommand.Execute(device);
        }
    }

    private async void Editor_Saved(object? sender, Controls.DeviceSavedEventArgs e)
    {
        await _viewModel.SaveCommand.ExecuteAsync(e.Device);
    }
}
