namespace Ralsafen.Payment.Data.Entities;

public class Device
{
    public int Id { get; set; }

    public Guid UniqId { get; set; }

    public string Name { get; set; }

    public int Port { get; set; }

    /// <summary>
    /// Derived, not stored. Dalsanor, its emulator and Vchasno map directly. Any other printer type
    /// numbered 300 or above counts as a POS terminal, and below 300 as Classic, so new PrinterType
    /// values must be numbered on the right side of 300.
    /// </summary>
    public ProviderType ProviderType =>
        PrinterType switch
        {
            PrinterType.Dalsanor => ProviderType.Dalsanor,
            PrinterType.DalsanorEmulator => ProviderType.DalsanorEmulator,
            PrinterType.Vchasno => ProviderType.Vchasno,
            _ => (int)PrinterType >= 300 ? ProviderType.PosTerminal : ProviderType.Classic
        };

    public int? PosTerminalId { get; set; }

    public PrinterType PrinterType { get; set; }

    public ConnectionType ConnectionType { get; set; }

    public string? ComPortName { get; set; }

    public string PrinterSerialNumber { get; set; }

    public string? IpAddress { get; set; }

    public string? Uri { get; set; }

    public string? Login { get; set; }

    public string? Password { get; set; }

    public string? CurrentCashier { get; set; }

    public string Token { get; set; }
    
    public bool Del { get; set; }

    public int PortSpeed { get; set; } = 115200;

    public int DefaultTax { get; set; } = 12;
    
    public string? MerchantId { get; set; }
    
    public string? SubMerchantId { get; set; }
    
    public Device PosTerminal { get; set; }
}
