/*
 * Edits a stored device or builds a new one. The constructor copies the device's values, or
 * defaults, into backing fields, which the toolkit's source generator turns into observable
 * properties with validation; dependent flags follow the chosen printer family. Save validates
 * every property and, only if none fails, builds a Device, asks the connection validator and keeps
 * the serial number it reports. BuildDevice can be called at any time: it maps the current values
 * back and fills defaults for empty choices.
 */
using System.ComponentModel.DataAnnotations;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using Ralsafen.Pay.Properties;
using Ralsafen.Pay.Services.Validators;
using Ralsafen.Pay.Validators;
using Ralsafen.Payment.Data.Domain;
using Ralsafen.Payment.Data.Entities;

namespace Ralsafen.Pay.ViewModels;

/// <summary>
/// The device editor: the device's fields with their rules; saving checks them, then checks the
/// connection to the device.
/// </summary>
public partial class DeviceEditViewModel : ObservableValidator
{
    private readonly Device? _device;
    private readonly Guid _uniqId;

    public DeviceEditViewModel(List<Device> terminals) : this(null, terminals)
    {
    }

    public DeviceEditViewModel(Device? device, List<Device> terminals)
    {
        _device = device;
        // A stored non-empty UniqId is kept; otherwise one new Guid is made here, so every
        // BuildDevice from this editor carries the same one.
        _uniqId = device is not null && device.UniqId != Guid.Empty ? device.UniqId : Guid.NewGuid();
        PosTerminals = terminals;
        // Backing fields are set directly, so the constructor raises no change notifications and
        // runs no validation.
        _printerFamily = FiscalPrinterFamily.Get(device?.PrinterType ?? PrinterType.Datecs);
        _name = device?.Name;
        _connectionType = device?.ConnectionType ?? ConnectionType.Serial;
        _comPortName = device?.ComPortName;
        // When Get finds no speed for the stored value (a new device passes 0), the last entry of
        // the list is used.
        _portSpeed = FiscalPrinterPortSpeed.Get(device?.PortSpeed ?? 0) ?? FiscalPrinterPortSpeed.Entities[^1];
        _ipAddress = device?.IpAddress;
        _port = device?.Port ?? 0;
        _uri = device?.Uri;
        _login = device?.Login;
        _password = device?.Password;
        _token = device?.Token;
        _merchantId = device?.MerchantId;
        _subMerchantId = device?.SubMerchantId;
        _serialNumber = device?.PrinterSerialNumber;
        // This must follow the family assignment, because TaxCodes reads PrinterFamily to pick the
        // Vchasno list or the general one. The code 12 is used when no device is given, and a code
        // missing from the chosen list leaves TaxCode null.
        _taxCode = TaxCodes.FirstOrDefault(x => x.Id == (device?.DefaultTax ?? 12));
        // For a new device the id compared is null, so no terminal is selected.
        _selectedPosTerminal = terminals.Find(x => x.Id == device?.PosTerminalId);
    }

    public List<FiscalPrinterFamily> Families { get; } = [.. FiscalPrinterFamily.Entities];
    public List<FiscalPrinterPortSpeed> PortSpeeds { get; } = [.. FiscalPrinterPortSpeed.Entities];
    public List<Device> PosTerminals { get; }
    public List<DefaultTaxCode> TaxCodes => PrinterFamily?.Id == PrinterType.Vchasno ? [.. DefaultTaxCode.GetVchasno()] : [.. DefaultTaxCode.Entities];

    /// <summary>
    /// Changing the family re-announces every flag and list derived from it, so the view updates
    /// which fields it shows and requires.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(TaxCodes), nameof(RequireUri), nameof(RequireLoginAndPass), nameof(IsVchasno), nameof(IsPos), nameof(CanUsePosTerminal), nameof(HasConnectionType))]
    [Required(ErrorMessageResourceType = typeof(Strings), ErrorMessageResourceName = nameof(Strings.Required))]
    private FiscalPrinterFamily? _printerFamily;

    [ObservableProperty]
    [Required(ErrorMessageResourceType = typeof(Strings), ErrorMessageResourceName = nameof(Strings.Required))]
    private string? _name;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsSerial), nameof(IsTcp))]
    private ConnectionType _connectionType;

    [ObservableProperty]
    [RequiredWhen(nameof(ConnectionType), ConnectionType.Serial)]
    private string? _comPortName;

    [ObservableProperty]
    private FiscalPrinterPortSpeed? _portSpeed;

    [ObservableProperty]
    [RequiredWhen(nameof(ConnectionType), ConnectionType.Tcp)]
    private string? _ipAddress;

    [ObservableProperty]
    [RequiredWhen(nameof(ConnectionType), ConnectionType.Tcp)]
    private int _port;

    [ObservableProperty]
    [RequiredWhen(nameof(RequireUri), true)]
    private string? _uri;

    [ObservableProperty]
    [RequiredWhen(nameof(RequireLoginAndPass), true)]
    private string? _login;

    [ObservableProperty]
    [RequiredWhen(nameof(RequireLoginAndPass), true)]
    private string? _password;

    [ObservableProperty]
    [RequiredWhen(nameof(IsVchasno), true)]
    private string? _token;

    [ObservableProperty]
    [RequiredWhenNotPos(nameof(PrinterFamily))]
    private DefaultTaxCode? _taxCode;

    [ObservableProperty] private Device? _selectedPosTerminal;
    [ObservableProperty] private string? _merchantId;
    [ObservableProperty] private string? _subMerchantId;
    [ObservableProperty] private string? _serialNumber;

    /// <summary>
    /// The last connection check failed (or the device is at work and was not checked).
    /// </summary>
    [ObservableProperty] private bool _isInvalid;

    public bool IsSerial => ConnectionType == ConnectionType.Serial;
    public bool IsTcp => ConnectionType == ConnectionType.Tcp;
    public bool HasConnectionType => PrinterFamily is { SupportTcp: true } or { SupportCOM: true };
    public bool RequireUri => PrinterFamily?.RequireUri == true;
    public bool RequireLoginAndPass => PrinterFamily?.RequireLoginAndPass == true;
    public bool IsVchasno => PrinterFamily?.Id == PrinterType.Vchasno;
    public bool IsPos => PrinterFamily?.IsPos() == true;
    /// <summary>
    /// A family that is itself a POS terminal can't be linked to another terminal.
    /// </summary>
    public bool CanUsePosTerminal => PrinterFamily?.PosIntegrationSupport == true && !IsPos;

    [RelayCommand]
    private async Task Save()
    {
        // Cleared first so that a failure flag from an earlier check doesn't stay shown while
        // fields fail validation or a new check runs.
        IsInvalid = false;
        ValidateAllProperties();
        // Any failed rule stops here, and the connection is then not checked.
        if (HasErrors)
            return;

        var result = await Ioc.Default.GetRequiredService<DeviceConnectionValidator>().IsValidAsync(BuildDevice());
        // On failure SerialNumber keeps its previous value; on success the reported one replaces
        // it.
        IsInvalid = !result.IsSuccess;
        if (result.IsSuccess)
            SerialNumber = result.SerialNumber;
    }

    /// <summary>
    /// Maps the current values to a new Device. It uses Id 0 for a new device, defaults for an
    /// empty family, speed or tax choice, and the POS link only when the family allows one. The
    /// original device's cashier and deletion flag are carried over unchanged.
    /// </summary>
    public Device BuildDevice() => new()
    {
        Id = _device?.Id ?? 0,
        UniqId = _uniqId,
        Name = Name!,
        PrinterType = PrinterFamily?.Id ?? PrinterType.Datecs,
        ConnectionType = ConnectionType,
        ComPortName = ComPortName,
        PortSpeed = PortSpeed?.Id ?? 6,
        IpAddress = IpAddress,
        Port = Port,
        Uri = Uri,
        Login = Login,
        Password = Password,
        Token = Token!,
        DefaultTax = TaxCode?.Id ?? 12,
        PosTerminalId = CanUsePosTerminal ? SelectedPosTerminal?.Id : null,
        MerchantId = MerchantId,
        SubMerchantId = SubMerchantId,
        PrinterSerialNumber = SerialNumber!,
        CurrentCashier = _device?.CurrentCashier,
        Del = _device?.Del ?? false,
    };
}
