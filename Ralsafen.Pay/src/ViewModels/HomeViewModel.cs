/*
 * Lists working devices and keeps a Selected flag set on at most one of them. Load wraps each
 * fetched device in a WorkingDeviceModel and picks the first one, but it does not set that model's
 * flag. Select sets the flag by clearing every flag, marking the current Selected model and
 * awaiting that model's own Load.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Ralsafen.Payment.Core.Application.Queries.Devices;
using System.Collections.Generic;
using System.Linq;

namespace Ralsafen.Pay.ViewModels;

public partial class HomeViewModel : ObservableObject
{
    private readonly IDevicesQueryService _queryService;
    [ObservableProperty] private List<WorkingDeviceModel>? _devices;
    [ObservableProperty] private WorkingDeviceModel? _selected;

    public HomeViewModel(IDevicesQueryService queryService)
    {
        this._queryService = queryService;
    }

    [RelayCommand]
    private async Task Load()
    {
       var devices = await _queryService.GetRroAsync();
       Devices = devices.ConvertAll(x => new WorkingDeviceModel(x));
       // Null when the device list is empty.
       Selected = Devices.FirstOrDefault();
    }

    [RelayCommand]
    private async Task Select()
    {
        if (Devices != null)
        {
            foreach (var device in Devices)
            {
                device.Selected = false;
            }
        }
        if (Selected is { } model)
        {
            model.Selected = true;
            await model.Load();
        }
    }
}
