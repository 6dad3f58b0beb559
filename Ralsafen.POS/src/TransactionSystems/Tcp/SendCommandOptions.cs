/*
 * Carries two send flags, WaitAck and WaitResult, both true by default.
 */
namespace Ralsafen.POS.TransactionSystems.Tcp
{
    public record struct SendCommandOptions(bool WaitAck = true, bool WaitResult = true);
}
