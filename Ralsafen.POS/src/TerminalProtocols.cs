/*
 * Names the protocols TerminalFactory chooses between; numbering skips 1, so ServusSystem990 is 3
 * and BPOS1 is 4.
 */
namespace Ralsafen.POS;

public enum TerminalProtocols
{
    TransactionSystem,
    PrivatBankJson = 2,
    ServusSystem990,
    BPOS1,


}
