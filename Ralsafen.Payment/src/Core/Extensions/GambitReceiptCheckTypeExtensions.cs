/*
 * Gives a gambit receipt a numeric check type: 1 for a return, else 0.
 */
using Ralsafen.Payment.Data.Models;

namespace Ralsafen.Payment.Core.Extensions;

public static class GambitReceiptCheckTypeExtensions
{
    public static int CheckType(this GambitReceipt gambit)
    {
        return gambit.IsReturn ? 1 : 0;
    }
}
