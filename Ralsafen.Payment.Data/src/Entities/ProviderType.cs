/*
 * Provider kinds spaced by ten, where Cpos and DalsanorProvider alias existing values.
 */
namespace Ralsafen.Payment.Data.Entities;

public enum ProviderType
{
    Classic = 0,
    Vchasno = 10,
    PosTerminal = 20,
    Dalsanor = 30,
    DalsanorEmulator = 40,
    Cpos = PosTerminal,
    DalsanorProvider = Dalsanor
}
