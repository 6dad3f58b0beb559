namespace Ralsafen.Payment.Data.Entities;

/// <summary>
/// Values are grouped by range: devices below 97, emulators and that family 97–100, then 200 and
/// 300 onward.
/// </summary>
public enum PrinterType
{
    Datecs = 0,
    Krypton = 1,
    Maria = 2,
    IKS = 3,
    MiniFP = 4,
    MiniT = 5,
    MG = 6,
    Leo = 7,
    
    ClassicEmulator = 97,
    DalsanorEmulator = 98,
    Dalsanor = 99,
    EMULATOR = 100,
    
    Vchasno = 200,
    PosTransactionSystem = 300,
    PrivatBankJson = 301,
    
    ServusSystem990 = 302,

    // Облік БПОЗ1
    BPOS1 = 303,

    /// <summary>
    /// The printers whose shift OrderService.OpenShift opens (OpenShiftSupport).
    /// </summary>
    Gambit = Dalsanor,
    VirtualPrinter = EMULATOR,
    /// <summary>
    /// The last printer number; terminals start at 300.
    /// </summary>
    Custom = 299
}
