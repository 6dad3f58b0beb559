/*
 * Drives a device list screen: it loads devices through a query service, keeps one selected device
 * with an edit model built for it, and writes saves and removals through a command service. Each
 * change reloads the whole list and then selects again, either the saved device by id or the first
 * entry. Selected and SelectedModel therefore always point at freshly loaded objects. Building an
 * edit model also fetches the POS terminal list. Saved reports the device count after each save.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Ralsafen.Payment.Core.Application.Queries.Devices;
using Ralsafen.Payment.Data.Entities;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Ralsafen.Pay.ViewModels
{

    /// <summary>
    /// Holds the size of the reloaded list after a save, or zero when that list is null.
    /// </summary>
    public class DeviceSavedEventArgs : EventArgs
    {
        public int Count { get; }

        public DeviceSavedEventArgs(int count)
        {
            Count = count;
        }
    }

    public partial class DevicesViewModel : ObservableObject
    {
        #region Bindables
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(IsSelected))]
        private Device? _selected;

        [ObservableProperty]
        private List<Device>? _devices;


        [ObservableProperty]
        private DeviceEditViewModel? _selectedModel;


        public bool IsSelected => Selected != null;
        #endregion

        #region Commands

        #region Select
        [RelayCommand]
        private async Task Select(Device? device)
        {
            // Terminals are fetched before choosing a constructor, so new and existing devices
            // both get the current terminal list.
            var terminals = await _queryService.GetPosTerminalsAsync();

            if (device != null)
            {
                SelectedModel = new DeviceEditViewModel(device, terminals);
            }
            else
            {
                // A null device gives an edit model with no device, which is what SelectFirst asks
                // for when the list is empty.
                SelectedModel = new DeviceEditViewModel(terminals);
            }
        }
        #endregion
        #region Add
        [RelayCommand]
        private async Task Add()
        {
            // The new device is not added to Devices; it only becomes the selection until it is
            // saved.
            Selected = new Device();
            await Select(Selected);
        }
        #endregion
        #region Save
        [RelayCommand(IncludeCancelCommand = true)]
        private async Task Save(Device device, CancellationToken cancellationToken)
        {
            var entity = await _commandService.SaveAsync(device, cancellationToken);

            // Calling the method directly, not LoadCommand, runs it under this command's token
            // regardless of the Load command's concurrency setting.
            await Load(cancellationToken);

            // The saved device is found by Id because reloading replaced every instance; if no Id
            // matches, Selected becomes null and Select builds an empty edit model.
            var selected = Devices?.Find(w => w.Id == entity.Id);
            Selected = selected;
            await Select(selected);

            Saved?.Invoke(this, new DeviceSavedEventArgs(_devices?.Count ?? 0));
        }

        public event EventHandler<DeviceSavedEventArgs>? Saved;
        #endregion
        #region Load
        [RelayCommand(AllowConcurrentExecutions = false, IncludeCancelCommand = true)]
        private async Task Load(CancellationToken cancellationToken)
        {
            Devices = await _queryService.GetAllAsync(cancellationToken);
        }
        #endregion
        #region Init
        [RelayCommand(AllowConcurrentExecutions = false, IncludeCancelCommand = true)]
        private async Task Init(CancellationToken cancellationToken)
        {
            await Load(cancellationToken);
            await SelectFirst();
        }
        #endregion
        #region Delete
        [RelayCommand(AllowConcurrentExecutions = false, IncludeCancelCommand = true)]
        private async Task Delete(CancellationToken cancellationToken)
        {
            // Nothing is selected, so there is nothing to remove.
            if (_selected == null)
            {
                return;
            }

            await _commandService.RemoveAsync(_selected.Id, cancellationToken);
            await Load(cancellationToken);
            await SelectFirst();
        }
        async Task SelectFirst()
        {
            // For example, with three devices loaded Devices[0] is selected; with zero, or a null
            // list, the selection is cleared.
            if (Devices != null && Devices.Count >= 1)
            {
                var first = Devices[0];
                Selected = first;
                await Select(first);
            }
            else
            {
                Selected = null;
                await Select(null);
            }
        }
        #endregion
        #endregion

        public DevicesViewModel(IDevicesQueryService queryService, IDevicesCommandService commandService)
        {
            _queryService = queryService;
            _commandService = commandService;
        }

        private readonly IDevicesQueryService _queryService;
        private readonly IDevicesCommandService _commandService;
    }
}
