/*
 * Holds fixed lists of tax codes as name and id records. The static Entities list is built once
 * from Get(), and Get(int) searches that list. GetVchasno() yields a separate set whose ids 1 to 9
 * repeat ids of the general set under other names. It is not part of Entities, so Get(int) never
 * returns its entries.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
namespace Ralsafen.Payment.Data.Domain;

public record DefaultTaxCode(string Name, int Id)
{

    public static readonly ImmutableList<DefaultTaxCode> Entities = Get().ToImmutableList();

    /// <summary>
    /// Returns null when no entry has the id, for example Get(13).
    /// </summary>
    public static DefaultTaxCode Get(int Id)
        => Entities.Find(x => x.Id == Id);
    
    public static IEnumerable<DefaultTaxCode> GetVchasno()
    {
        yield return new("ПДВ 20%", 1);
        yield return new("Без ПДВ", 2);
        yield return new("ПДВ 20% + акциз 5%", 3);
        yield return new("ПДВ 7%", 4);
        yield return new("ПДВ 0%", 5);
        yield return new("Без ПДВ + акциз 5%", 6);
        yield return new("Не є об`єктом ПДВ", 7);
        yield return new("ПДВ 20% + ПФ 7.5%", 8);
        yield return new("ПДВ 14%", 9);
    }
    /// <summary>
    /// Ids are unique within this set even though 10 to 12 come first, so Find has one match at
    /// most.
    /// </summary>
    public static IEnumerable<DefaultTaxCode> Get()
    {
        yield return new DefaultTaxCode("НДС 20% (А) [10]", 10);
        yield return new DefaultTaxCode("НДС 0% (Б) [11]", 11);
        yield return new DefaultTaxCode("Без оподаткування [12]", 12);
        yield return new DefaultTaxCode("A [1]", 1);
        yield return new DefaultTaxCode("Б [2]", 2);
        yield return new DefaultTaxCode("В [3]", 3);
        yield return new DefaultTaxCode("Г [4]", 4);
        yield return new DefaultTaxCode("Д [5]", 5);
        yield return new DefaultTaxCode("Е [6]", 6);
        yield return new DefaultTaxCode("Є [7]", 7);
        yield return new DefaultTaxCode("Ж [8]", 8);
        yield return new DefaultTaxCode("З [9]", 9);
    }
}
