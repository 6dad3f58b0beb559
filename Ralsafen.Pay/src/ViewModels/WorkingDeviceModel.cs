/*
 * A WPF view model for one fiscal printer device. It starts and stops the device's payment job
 * processors, shows shift totals and runs report and receipt commands. The Device constructor
 * resolves its services from Ioc.Default and reads whether processors already exist and are
 * running. Each printing command takes a driver from the provider factory and calls the order
 * service, and most then refresh serial number and shift figures through UpdateData. Start has to
 * succeed before the printing commands do anything, and Stop drops the processors so the next
 * Start gets a fresh set.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;

using Ralsafen.Pay.Services.HostedServices;

using Ralsafen.Pay.Services.Provider;
using Ralsafen.Payment.Core.Application.Context;
using Ralsafen.Payment.Core.Application.Services.Order;
using Ralsafen.Payment.Data.Entities;
using Ralsafen.Payment.Services;

using Microsoft.Extensions.DependencyInjection;

namespace Ralsafen.Pay.ViewModels;

public partial class WorkingDeviceModel : ObservableObject
{
    /// <summary>
    /// Shared per-device store of processors: read with Get at construction, filled by GetOrCreate
    /// in Start, emptied by Remove in Stop.
    /// </summary>
    private readonly PaymentJobAccessor _paymentJobAccessor;
    /// <summary>
    /// Null when no processors existed for the device at construction or after Stop; Start assigns
    /// it again.
    /// </summary>
    private PaymentJobProcessors? _paymentJobProcessors;
    private readonly IProviderFactory? _providerFactory;
    private readonly IOrderService? _orderService;
    private readonly ApplicationContext? _context;
    private readonly FiscalPrinterFamily _printerFamily;
    public Device Device => _device;

    private readonly Device _device;
    private readonly NotificationListViewModel _notificationListViewModel;

    [ObservableProperty] private bool _usePosTerminal;
    [ObservableProperty] private bool _started;
    [ObservableProperty] private string? _currentCashier;
    [ObservableProperty] private string? _name;
    [ObservableProperty] private double _serviceReceiptValue;
    [ObservableProperty] private string? _serialNumber;
    [ObservableProperty] private decimal _cash;
    [ObservableProperty] private decimal _card;
    [ObservableProperty] private int _shiftNumber;
    [ObservableProperty] private int? _lastReceipt;
    public bool HasPosTerminal => _device.PosTerminalId.HasValue;
    public bool ServiceInOutSupport => _printerFamily.ServiceInOutSupport;
    public FiscalPrinterFamily PrinterFamily => _printerFamily;
    public NotificationListViewModel NotificationListViewModel => _notificationListViewModel;
    public ObservableCollection<NotificationItem> Events => _notificationListViewModel.Events;
    public bool IsPos => (int)_device.PrinterType >= 300;
    [ObservableProperty] private bool _selected;

    /// <summary>
    /// Builds a virtual printer with only a name: all services stay null and Started is false, so
    /// the guarded commands return at once.
    /// </summary>
    internal WorkingDeviceModel(string name)
    {
        _device = new Device { Name = name, PrinterType = PrinterType.VirtualPrinter };

        _name = _device.Name;
        _printerFamily = FiscalPrinterFamily.Get(_device.PrinterType);

        _paymentJobAccessor = null!;
        _providerFactory = null!;
        _orderService = null!;
        _context = null!;
        _paymentJobProcessors = null!;

        Started = false;
        _notificationListViewModel = null!;
        CurrentCashier = name;
    }

    public WorkingDeviceModel(Device device)
    {
        _device = device;
        _printerFamily = FiscalPrinterFamily.Get(_device.PrinterType);

        _name = device.Name;
        _paymentJobAccessor = Ioc.Default.GetRequiredService<PaymentJobAccessor>();
        _providerFactory = Ioc.Default.GetRequiredService<IProviderFactory>();
        _orderService = Ioc.Default.GetRequiredService<IOrderService>();
        _context = Ioc.Default.GetRequiredService<ApplicationContext>();
        _notificationListViewModel = Ioc.Default.GetRequiredService<NotificationListViewModel>();

        _paymentJobProcessors = _paymentJobAccessor.Get(device);
        // Started is true only when processors were found and their status is Started, so a device
        // already running elsewhere opens as started.
        Started = _paymentJobProcessors is not null && _paymentJobProcessors.Status == PaymentJobStatus.Started;
        // Cashier precedence: the running processors' cashier, then the device's stored one, then
        // the logged-in user's short name; if all are null, Start refuses to run.
        CurrentCashier = _paymentJobProcessors?.CurrentCashier ?? _device.CurrentCashier ?? _context.User?.GetShortName();
        UsePosTerminal = device.PosTerminalId.HasValue;
    }

    /// <summary>
    /// The serial number is always copied, while shift figures change only when the driver returns
    /// a status; on null the previous totals stay shown.
    /// </summary>
    private async Task UpdateData(IDriver driver)
    {
        SerialNumber = driver.SerialNumber;
        var shiftStatus = await driver.GetShiftStatus();
        if (shiftStatus is not null)
        {
            LastReceipt = shiftStatus.LastReceiptNumber;
            ShiftNumber = shiftStatus.ShiftNumber;
            Card = shiftStatus.Card;
            Cash = shiftStatus.Cash;
        }
    }

    [RelayCommand]
    private async Task Refresh()
    {
        if (!Started)
            return;

        // The null-conditional makes a missing factory yield a null driver, which ends the refresh
        // quietly.
        var driver = _providerFactory?.Get(Device);

        if (driver is null)
            return;

        await UpdateData(driver);
    }

    [RelayCommand]
    private void ChangeUsePos()
    {
        // With no processors (stopped), the flag only stays in UsePosTerminal and is applied when
        // Start creates or reuses processors.
        if (_paymentJobProcessors is not null)
        {
            _paymentJobProcessors.UsePosTerminal = UsePosTerminal;
        }
    }

    [RelayCommand]
    public async Task Load()
    {
        // Selection runs even when stopped, so the notification list follows whichever device is
        // opened.
        NotificationListViewModel.Select(Device);
        
        if (!Started)
            return;
        await Refresh();
    }

    [RelayCommand]
    private async Task ZReport()
    {
        if (!Started)
            return;
        if (MessageBox.Show(Properties.Strings.PrintZReportConfirmation, Properties.Strings.Attention, MessageBoxButton.YesNo,
                MessageBoxImage.Question) != MessageBoxResult.Yes)
            return;
        var driver = _providerFactory?.Get(Device);
        if (driver is null)
            return;
        // Stops the device only when the report succeeded and the printer family requires it; no
        // UpdateData follows, since a stop may follow.
        var result = await _orderService?.ZReport(driver)!;
        if (result.Success && _printerFamily.StopAfterZReport)
            await Stop();
    }

    [RelayCommand]
    private async Task XReport()
    {
        if (!Started)
            return;
        var driver = _providerFactory?.Get(Device);
        if (driver is null)
            return;

        // The report result is ignored; figures are refreshed either way.
        await _orderService?.XReport(driver)!;

        await UpdateData(driver);
    }

    [RelayCommand]
    private async Task NullReceipt()
    {
        if (!Started)
            return;
        var driver = _providerFactory?.Get(Device);
        if (driver is null)
            return;
        await _orderService?.PrintNullReceiptAsync(driver)!;


        await UpdateData(driver);
    }

    [RelayCommand]
    private async Task DuplicateReceipt()
    {
        if (!Started)
            return;
        var driver = _providerFactory?.Get(Device);
        if (driver is null)
            return;

        await _orderService?.PrintDuplicateReceipt(driver)!;

        await UpdateData(driver);
    }

    [RelayCommand]
    private async Task Report(Controls.CustomReportArgs args)
    {
        if (!Started)
            return;
        var driver = _providerFactory?.Get(Device);
        if (driver is null)
            return;

        // args.Index picks which custom report the order service prints.
        await _orderService?.PrintReport(driver, args.Index)!;

        await UpdateData(driver);
    }

    [RelayCommand]
    private async Task PeriodicReport(Controls.PeriodicReportArgs args)
    {
        if (!Started)
            return;

        var driver = _providerFactory?.Get(Device);

        if (driver is null)
            return;

        // The period bounds and the full/short choice are passed through unchecked.
        await _orderService?.PrintPeriodicReport(driver, args.From, args.To, args.IsFull)!;
        await UpdateData(driver);
    }

    [RelayCommand]
    private async Task Stop()
    {
        if (!Started)
            return;
        // With no processors there is nothing to stop, so only the flag is cleared.
        if (_paymentJobProcessors is null)
        {
            Started = false;
            return;
        }

        await _paymentJobProcessors.Stop(CancellationToken.None);
        // The processors belong to the cashier they were started for: they leave the accessor, so
        // the next Start creates them for the cashier given then.
        _paymentJobAccessor.Remove(new PaymentJobItem(_device, JobItemType.Stop, _paymentJobProcessors.CurrentCashier ?? string.Empty))?.Dispose();
        _paymentJobProcessors = null;
        Started = false;
    }

    [RelayCommand]
    private async Task ServiceReceipt(double value)
    {
        if (!Started)
            return;

        // A zero amount is ignored; the sign picks the prompt, e.g. -500 formats
        // ServiceOutConfirmation with -500 and 250 formats ServiceInConfirmation with 250.
        if (value == 0)
            return;

        string message;

        if (value < 0)
        {
            message = string.Format(Properties.Strings.Culture, Properties.Strings.ServiceOutConfirmation, value);
        }
        else
        {
            message = string.Format(Properties.Strings.Culture, Properties.Strings.ServiceInConfirmation, value);
        }

        if (MessageBox.Show(message, Properties.Strings.Attention, MessageBoxButton.YesNo, MessageBoxImage.Question) !=
            MessageBoxResult.Yes)
            return;
        var driver = _providerFactory?.Get(Device);
        if (driver is null)
            return;
        var result = await _orderService?.ServiceReceipt(driver, value)!;
        if (result.Success)
        {
            // The entered amount is reset only on success, so a failed service receipt keeps the
            // value for another try.
            ServiceReceiptValue = 0;
            await UpdateData(driver);
        }
    }

    [RelayCommand]
    private async Task Start()
    {
        // A second Start while running, or a Start without a cashier, does nothing.
        if (Started || string.IsNullOrEmpty(CurrentCashier))
            return;
        // Reuses processors found at construction or left by a Start that did not complete; Stop
        // removes them, so a new set is created here, bound to the current cashier.
        _paymentJobProcessors ??= _paymentJobAccessor.GetOrCreate(_device, CurrentCashier);
        _paymentJobProcessors.UsePosTerminal = UsePosTerminal;

        // An exception from starting is shown to the cashier; processors started for a device that
        // did not start are stopped again, so none runs while the view shows the device stopped.
        try
        {
            var result = await _paymentJobProcessors.StartAsync(CancellationToken.None);
            if (result.IsSuccess)
            {
                // Started is set only after a driver is obtained and the shift opened, so any
                // earlier return or exception leaves it false.
                var driver = await _providerFactory!.GetAndStartDriver(Device, false);

                if (driver is null)
                    return;

                // Records the shift and its cashier; a Z report clears that cashier again.
                await _orderService!.OpenShift(driver, CurrentCashier);
                Started = true;

                await UpdateData(driver);
            }
        }
        catch (Exception e)
        {
            // Started is checked because an exception from UpdateData after a successful start
            // must not stop processors that are running.
            if (!Started)
                await _paymentJobProcessors.Stop(CancellationToken.None);
            // GetBaseException shows the innermost exception's message rather than a wrapper's.
            MessageBox.Show(e.GetBaseException().Message, Properties.Strings.Error, MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
}
