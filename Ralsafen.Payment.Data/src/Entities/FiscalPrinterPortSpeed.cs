/*
 * Lists the selectable serial port speeds, each pairing an id and a display name with its baud
 * rate.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
namespace Ralsafen.Payment.Data.Entities;

public record FiscalPrinterPortSpeed(int Id, string Name, int BaudRate)
{
    public static readonly ImmutableList<FiscalPrinterPortSpeed> Entities = Get().ToImmutableList();
    
    /// <summary>
    /// Looks up Entities by id, which runs 1 to 6, and returns null for any other id, such as 0 or
    /// 7.
    /// </summary>
    public static FiscalPrinterPortSpeed Get(int Id) 
        => Entities.Find(x => x.Id == Id);

    public static IEnumerable<FiscalPrinterPortSpeed> Get()
    {
        yield return new(1, "4800 бод", 4800);
        yield return new(2, "9600 бод", 9600);
        yield return new(3, "19200 бод", 19200);
        yield return new(4, "38400 бод", 38400);
        yield return new(5, "57600 бод", 57600);
        yield return new(6, "115200 бод", 115200);
    }
}
