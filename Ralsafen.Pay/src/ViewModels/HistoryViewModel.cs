/*
 * Pages through reports, optionally filtered to one device, fifty at a time. Init fetches the
 * device list, raises DeviceLoaded, then loads the first page. Next, Prev and Select change Page
 * or the filter, then reload through Load, which queries with the current SelectedDevice and Page.
 * Each command also has a cancel command. CanNext and CanPrev are re-raised whenever Reports or
 * Page change.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Ralsafen.Payment.Core.Application.Modules.Reports;
using Ralsafen.Payment.Core.Application.Queries.Devices;
using Ralsafen.Payment.Data.Entities;

namespace Ralsafen.Pay.ViewModels
{
    public partial class HistoryViewModel : ObservableObject
    {
        private readonly IReportQueryService _queryService;
        private readonly IDevicesQueryService _devicesQueryService;
        [ObservableProperty] private List<Device>? _devices;
        [ObservableProperty] private Device? _selectedDevice;
        [ObservableProperty][NotifyPropertyChangedFor(nameof(CanNext))] private List<ReportDto>? _reports;
        [ObservableProperty][NotifyPropertyChangedFor(nameof(CanPrev))] private int _page = 1;


        private readonly int _size = 50;

        public HistoryViewModel(IReportQueryService queryService, IDevicesQueryService devicesQueryService)
        {
            _queryService = queryService;
            _devicesQueryService = devicesQueryService;
        }

        /// <summary>
        /// A full page, for example 50 of 50, enables Next, while a shorter one such as 37 marks
        /// the last page. Before the first load Reports is null, which also counts as enabled.
        /// </summary>
        public bool CanNext => Reports == null || Reports.Count == _size;
        public bool CanPrev => Page > 1;

        public event EventHandler? DeviceLoaded;

        [RelayCommand(IncludeCancelCommand = true)]
        private async Task Init(CancellationToken cancellationToken)
        {
            Devices = await _devicesQueryService.GetRroAsync(cancellationToken);
            // Raised after Devices is assigned and before any reports are requested.
            DeviceLoaded?.Invoke(this, EventArgs.Empty);
            await Load(cancellationToken);
        }

        [RelayCommand(IncludeCancelCommand = true)]
        private async Task Next(CancellationToken cancellationToken)
        {
            // Page is not bounded here, so only CanNext and CanPrev keep it in range.
            Page++;
            await Load(cancellationToken);
        }

        [RelayCommand(IncludeCancelCommand = true)]
        private async Task Prev(CancellationToken cancellationToken)
        {
            Page--;
            await Load(cancellationToken);
        }

        [RelayCommand(IncludeCancelCommand = true)]
        private async Task Select(Device? device, CancellationToken cancellationToken)
        {
            SelectedDevice = device;
            // Resets to page 1 so the page number is counted within the new filter.
            Page = 1;
            await Load(cancellationToken);
        }

        [RelayCommand(IncludeCancelCommand = true)]
        private async Task ClearFilter(CancellationToken cancellationToken)
        {
            // A null device makes Load pass a null device id, which queries without a device
            // filter.
            await Select(null, cancellationToken);
        }

        [RelayCommand(IncludeCancelCommand = true)]
        private async Task Load(CancellationToken cancellationToken)
        {
            Reports = await _queryService.GetAllAsync(SelectedDevice?.Id,Page,_size, cancellationToken);
        }
    }
}
