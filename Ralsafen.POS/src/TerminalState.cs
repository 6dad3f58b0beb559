/*
 * States an ITerminal reports; None is the default value 0.
 */
namespace Ralsafen.POS;

public enum TerminalState
{
    None, Started, Busy
}
