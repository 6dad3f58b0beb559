/*
 * Checks whether a device's settings can connect and returns a DeviceValidationResult.
 * IsValidAsync routes each device by PrinterType. The driver path refuses while the device's
 * payment job holds a connected hub. Otherwise it drops any cached driver, runs a validate-only
 * connection through the provider factory to read the serial number, and removes that driver
 * again. The POS path rejects a clash with another stored device's endpoint, verifies the
 * connection through the POS provider accessor, then starts a terminal and reads its id within a
 * 20-second limit. Exceptions are logged and become IsError results.
 */
using Ralsafen.Pay.Services.HostedServices;
using Ralsafen.Pay.Services.Provider;
using Ralsafen.Payment.Core.Application.PosProviders;
using Ralsafen.Payment.Core.Application.Queries.Devices;
using Ralsafen.Payment.Core.Extensions;
using Ralsafen.Payment.Data.Entities;
using Microsoft.Extensions.Logging;

namespace Ralsafen.Pay.Services.Validators
{
    /// <summary>
    /// | <see cref="DeviceValidationResult"/> | Meaning       |
    /// |--------------------------------------|---------------|
    /// | IsStarted = true                     | denied        |
    /// | IsError = true                       | operation fail|
    /// | IsSuccess = true                     | operation ok  |
    /// </summary>
    public record DeviceValidationResult(bool IsSuccess, bool IsStarted = false, bool IsError = false, string? SerialNumber = null);

    public partial class DeviceConnectionValidator
    {
        private readonly PaymentJobAccessor _paymentJobAccessor;
        private readonly IProviderFactory _providerFactory;
        private readonly IDevicesQueryService _devicesQueryService;
        private readonly ILogger<DeviceConnectionValidator> _logger;
        private readonly POS.ITerminalFactory _terminalFactory;
        private readonly IPosProviderAccessor _posProviderAccessor;

        public DeviceConnectionValidator(PaymentJobAccessor paymentJobAccessor,
            IProviderFactory providerFactory,
            IDevicesQueryService devicesQueryService,
            ILogger<DeviceConnectionValidator> logger,
            POS.ITerminalFactory terminalFactory,
            IPosProviderAccessor posProviderAccessor)
        {
            _paymentJobAccessor = paymentJobAccessor;
            _providerFactory = providerFactory;
            _devicesQueryService = devicesQueryService;
            _logger = logger;
            _terminalFactory = terminalFactory;
            _posProviderAccessor = posProviderAccessor;
        }

        [LoggerMessage(1, LogLevel.Error, "Error while validating device {Name} for connection type {ConnectionType}", EventName = "DeviceConnectionValidatorError")]
        private partial void LogError(Exception ex, string name, Payment.Data.Entities.ConnectionType connectionType);
        [LoggerMessage(2, LogLevel.Warning, "Validation Error - {Reason} for {Family} [{Name}]", EventName = "DeviceConnectionValidatorWarning")]
        private partial void LogWarning(string reason, string family, string? name);

        /// <summary>
        /// With no device, the family lookup uses PrinterType.Custom, and the logged name is null.
        /// </summary>
        private void LogWarning(string reason, Device? device)
        {
            FiscalPrinterFamily? fiscalPrinter = FiscalPrinterFamily.Get(device?.PrinterType ?? PrinterType.Custom);
            LogWarning(reason, fiscalPrinter?.Name, device?.Name);
        }

        private async ValueTask<DeviceValidationResult> ValidateRro(Device _device, CancellationToken cancellationToken = default)
        {
            // The stored copy is used only to find the payment job; every later step uses the
            // device that was passed in.
            Device? device = await _devicesQueryService.GetByIdAsync(_device.Id, cancellationToken);
            if (device is not null && _paymentJobAccessor.Exists(device))
            {
                var job = _paymentJobAccessor.Get(device);
                // A hub that is still connected yields IsStarted = true, which means the
                // validation is denied, not that it failed.
                if (job is not null && job.HubConnectionState == Microsoft.AspNetCore.SignalR.Client.HubConnectionState.Connected)
                {
                    LogWarning("Hub is connected", _device);
                    return new DeviceValidationResult(false, true);
                }
            }
            if (_device is not null)
            {
                // Without this removal, GetAndStartDriver would hand back an already cached driver
                // and skip the connection check.
                _providerFactory.Remove(_device);
            }
            if (_device is null)
            {
                LogWarning("Device not found", _device);
                return new DeviceValidationResult(false, false, true);
            }
            try
            {
                // validateOnly is true, so the driver runs ValidateConnection instead of Start.
                // For the emulator this leaves its shift closed.
                var result = await _providerFactory.GetAndStartDriver(_device, true);
                if (result is null)
                {
                    LogWarning("Failed to start", _device);
                    return new DeviceValidationResult(false, false, true);
                }
                return new DeviceValidationResult(true, false, false, result.SerialNumber);
            }
            catch (Exception e)
            {
                LogError(e, _device?.Name, _device?.ConnectionType ?? default);
                return new(false, false, true);
            }
            finally
            {
                // Runs on every exit from the try block, so no driver created for validation stays
                // cached. After a success this fires DeviceDisconnected and disposes the driver;
                // after a failure nothing was cached, so nothing fires.
                _providerFactory.Remove(_device);
            }
        }

        private async ValueTask<DeviceValidationResult> ValidatePos(Device device, CancellationToken cancellationToken = default)
        {
            try
            {
                // The linked token ends on the caller's cancellation or after 20 seconds,
                // whichever comes first. It bounds the device query and the terminal's start and
                // id calls.
                using var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
                cts.CancelAfter(TimeSpan.FromSeconds(20));

                if (device.Id > 0)
                {
                    // Only a positive Id is removed from the POS provider accessor; a device with
                    // Id 0 or less skips this step.
                    _posProviderAccessor.Remove(device.Id);
                }

                var devices = await _devicesQueryService.GetAllAsync(cts.Token);
                // Rejects a second device on the same connection type and endpoint: the IP address
                // for Tcp, the COM port name for every other type. The device itself is
                // excluded by Id.
                if (devices.Exists(x => x.Id != device.Id
                    && device.ConnectionType == x.ConnectionType
                    && (device.ConnectionType == ConnectionType.Tcp
                        ? device.IpAddress == x.IpAddress
                        : device.ComPortName == x.ComPortName)))
                {
                    // Example: a new Tcp device with Id 0 and the same IP address as stored Tcp
                    // device 7 ends here, while two devices of another connection type that share
                    // an IP address but use different COM ports pass.
                    LogWarning("Already exists with such configs", device);
                    return new DeviceValidationResult(false, false, true);
                }

                bool result = await _posProviderAccessor.VerifyConnection(device);
                if (!result)
                {
                    return new DeviceValidationResult(false, false, true);
                }

                // The terminal is disposed when the try block ends, on the success path and on the
                // failure path.
                using var terminal = device.CreateTerminal(_terminalFactory);

                await terminal.StartAsync(cts.Token);
                string? terminalId = await terminal.GetTerminalIdAsync(cts.Token);

                // A started terminal that reports no id counts as a failed connection.
                if (terminalId is not null)
                {
                    return new DeviceValidationResult(true, false, false, terminalId);
                }
                LogWarning("Can not connect", device);
                return new DeviceValidationResult(false, false, true);
            }
            catch (Exception e)
            {
                LogError(e, device.Name, device.ConnectionType);
                return new DeviceValidationResult(false, false, true);
            }
        }

        public async ValueTask<DeviceValidationResult> IsValidAsync(
            Device device,
            CancellationToken cancellationToken = default)
        {
            if (device is null)
            {
                return new DeviceValidationResult(false, false, true);
            }
            // PrinterType values at or below Custom take the driver path; every later value is
            // validated as a POS terminal.
            if (device.PrinterType <= PrinterType.Custom)
            {
                return await ValidateRro(device, cancellationToken);
            }
            else
            {
                return await ValidatePos(device, cancellationToken);
            }
        }
    }
}
