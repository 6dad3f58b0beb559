/*
 * Lets a Privat24 response expose its terminal version as a settable string.
 */
namespace Ralsafen.POS.Privat24.Tcp;

public interface ITerminalVersionResponse
{
    public string Version { get; set; }
}
