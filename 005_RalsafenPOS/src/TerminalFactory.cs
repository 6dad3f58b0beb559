using System.Runtime.CompilerServices;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.DependencyInjection;

using Microsoft.Extensions.Logging;

using Ralsafen.POS.Privat24.Tcp;
using Ralsafen.POS.Privat24.Serial;
using Ralsafen.POS.TransactionSystems.Tcp;
using Ralsafen.POS.TransactionSystems.Serial;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Ralsafen.POS;


internal interface ITerminalStaticFactory
{
    /// <summary>
    /// Static abstract members let each protocol's terminal type serve as a factory without an
    /// instance.
    /// </summary>
    static abstract ITerminal CreateTcp(Guid id, string ipAddres, int port, ILoggerFactory loggerFactory);

    static abstract ITerminal CreateSerial(Guid id, string comPortName, int baudRate, ILoggerFactory loggerFactory);
}

public interface ITerminalFactory
{
    /// <summary>
    /// Chooses the implementation by protocol; options carry the TCP or serial settings.
    /// </summary>
    public ITerminal Create(Guid id, TerminalProtocols protocol, TerminalOptions options);
}
