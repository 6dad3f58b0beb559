using System.Collections.Generic;
using System.Collections.Immutable;
namespace Ralsafen.Payment.Data.Entities;

/// <summary>
/// Object for store data about protocols and printer
/// </summary>
/// <param name="Id">Id of printer</param>
/// <param name="Name">Name and protocol of printer</param>
/// <param name="Description">Protocol name</param>
/// <param name="SupportTcp">Is printer support tcp</param>
/// <param name="SupportCOM">Is printer support COM (USB)</param>
/// <param name="DefaultPort">Default port for tcp protocol</param>
public record FiscalPrinterFamily(PrinterType Id, string Name, string Description, bool SupportTcp = true, bool SupportCOM = true, int DefaultPort = 0)
{
    /// <summary>
    /// Built once when the type is first used; lookups below read this list, so entries added to
    /// Get() appear only through it.
    /// </summary>
    public static readonly ImmutableList<FiscalPrinterFamily> Entities = Get().ToImmutableList();
    
    /// <summary>
    /// Returns null when no entry carries the given Id, so callers must check before using the
    /// result.
    /// </summary>
    public static FiscalPrinterFamily Get(PrinterType Id) 
        => Entities.Find(x => x.Id == Id);
    
    /// <summary>
    /// Dalsanor and its emulator are the only families that need a URI and credentials instead of a
    /// port.
    /// </summary>
    public bool RequireUri => Id is PrinterType.Dalsanor or PrinterType.DalsanorEmulator;
    public bool RequireLoginAndPass => Id is PrinterType.Dalsanor or PrinterType.DalsanorEmulator;
    /// <summary>
    /// Service cash in/out and void checks are reported as unsupported only for the two Dalsanor types;
    /// extended reports and duplicate checks for Vchasno too.
    /// </summary>
    public bool ServiceInOutSupport => (Id is PrinterType.Dalsanor or PrinterType.DalsanorEmulator) is false;
    public bool OpenShiftSupport => Id is PrinterType.Dalsanor or PrinterType.DalsanorEmulator;
    public bool StopAfterZReport => Id is PrinterType.Dalsanor or PrinterType.DalsanorEmulator;
    public bool ExtendedReportsSupport => (Id is PrinterType.Dalsanor or PrinterType.DalsanorEmulator or PrinterType.Vchasno) is false;
    public bool VoidCheckSupport => (Id is PrinterType.Dalsanor or PrinterType.DalsanorEmulator) is false;
    public bool DuplicateCheckSupport => (Id is PrinterType.Dalsanor or PrinterType.DalsanorEmulator or PrinterType.Vchasno) is false;

    /// <summary>
    /// Vchasno joins the Dalsanor types here, so it has no POS integration even though it supports
    /// other printer features.
    /// </summary>
    public bool PosIntegrationSupport =>
        Id switch
        {
            PrinterType.Dalsanor => false,
            PrinterType.DalsanorEmulator => false,
            PrinterType.Vchasno => false,
            _ => true
        };

    /// <summary>
    /// These four Ids are payment terminals rather than fiscal printers, though they share this
    /// list and its PrinterType.
    /// </summary>
    public bool IsPos() => this.Id is PrinterType.PosTransactionSystem or PrinterType.PrivatBankJson
        or PrinterType.ServusSystem990 or PrinterType.BPOS1;
    
    /// <summary>
    /// Each call yields new instances; use Entities for the shared list.
    /// </summary>
    public static IEnumerable<FiscalPrinterFamily> Get()
    {
        yield return new(PrinterType.Datecs, "Datecs FP3530T\\ЕКСЕЛЛІО\\KBM", "Протокол Datecs", DefaultPort: 9100);
        yield return new(PrinterType.Krypton, "Datecs FP\\Datecs SMP", "Протокол Криптон", DefaultPort: 0);
        yield return new(PrinterType.Maria, "Мария", "Мария", DefaultPort: 4545);
        yield return new(PrinterType.IKS, "IKС\\MG (COM)\\FR90.XM\\ФР7", "", DefaultPort: 23333);
        yield return new(PrinterType.MiniFP, "MIНI-ФП4\\MIНI-ФП6", "", DefaultPort: 0);
        yield return new(PrinterType.MiniT, "MINI-Т\\МІНІ-ФП\\ВІКІНГ", "", DefaultPort: 21700);
        // The TCP variant of MG (its COM variant is listed under IKS); its DefaultPort stays at 0.
        yield return new(PrinterType.MG, "MG (TCP)\\FR90.XM", "");
        yield return new(PrinterType.Leo, "LeoCAS", "", DefaultPort: 30000);
        yield return new(PrinterType.EMULATOR, "ЭМУЛЯТОР ФИСКАЛЬНОГО РЕГИСТРАТОРА", "ЭМУЛЯТОР ФИСКАЛЬНОГО РЕГИСТРАТОРА", DefaultPort: 0);
        // Vchasno is TCP only, on port 3939.
        yield return new(PrinterType.Vchasno, "Вчасно каса", "Вчасно каса", SupportCOM: false, DefaultPort: 3939);
        yield return new(PrinterType.PosTransactionSystem, "POS Transaction system", "POS термінал 1");
        yield return new(PrinterType.PrivatBankJson, "Приват банк JSON", "Приват банк JSON", DefaultPort: 2000);
        yield return new(PrinterType.ServusSystem990, "SSI 990", "SSI 990", DefaultPort: 2000);
        yield return new(PrinterType.BPOS1, "BPOS1 (УкрСіб)", "BPOS1", DefaultPort: 2100);
        // The positional false, false turn off both TCP and COM; connection goes by URI instead.
        yield return new(PrinterType.Dalsanor, "Dalsanor", "Dalsanor", false, false);
        yield return new(PrinterType.DalsanorEmulator, "Dalsanor emulator", "Dalsanor emulator", false, false);
        yield return new(PrinterType.ClassicEmulator, "RRO emulator", "RRO emulator");
    }
}
