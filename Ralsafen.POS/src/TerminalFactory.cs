/*
 * Turns a protocol choice and connection options into a terminal. Each terminal class exposes
 * static CreateTcp and CreateSerial methods through ITerminalStaticFactory, and the generic Create
 * picks one depending on whether the options describe TCP. Every terminal receives the factory's
 * logger factory, or a no-op one when none is given. A dependency-injection extension registers
 * the factory once.
 */
using System.Runtime.CompilerServices;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.DependencyInjection;

using Microsoft.Extensions.Logging;

using Ralsafen.POS.Privat24.Tcp;
using Ralsafen.POS.TransactionSystems.Tcp;
using Ralsafen.POS.TransactionSystems.Serial;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Ralsafen.POS;


/// <summary>
/// Static abstract members let Create&lt;T&gt; call a terminal type's own creation methods without
/// needing an instance.
/// </summary>
internal interface ITerminalStaticFactory
{
    static abstract ITerminal CreateTcp(Guid id, string ipAddres, int port, ILoggerFactory loggerFactory);

    static abstract ITerminal CreateSerial(Guid id, string comPortName, int baudRate, ILoggerFactory loggerFactory);
}

public interface ITerminalFactory
{
    public ITerminal Create(Guid id, TerminalProtocols protocol, TerminalOptions options);
}

/// <summary>
/// Creates the terminal of a protocol through that terminal's own static factory, over TCP when the
/// options carry an IP address and over a COM port otherwise.
/// </summary>
public class TerminalFactory(ILoggerFactory? loggerFactory = null) : ITerminalFactory
{
    private readonly ILoggerFactory _loggerFactory = loggerFactory ?? NullLoggerFactory.Instance;

    /// <summary>
    /// BPOS1 has no arm here, so it throws NotSupportedException like any undefined value.
    /// </summary>
    public ITerminal Create(Guid id, TerminalProtocols protocol, TerminalOptions options) => protocol switch
    {
        TerminalProtocols.TransactionSystem => Create<TransactionSystems.TransactionSystemPosTerminal>(id, options),
        TerminalProtocols.PrivatBankJson => Create<Privat24.PrivatPosTerminal>(id, options),
        TerminalProtocols.ServusSystem990 => Create<ServusSystem.ServusSystemTerminal>(id, options),
        _ => throw new NotSupportedException($"{protocol} is not supported")
    };

    /// <summary>
    /// The ! only silences null warnings; a null IpAddress or ComPortName is passed on as is.
    /// </summary>
    private ITerminal Create<T>(Guid id, TerminalOptions options) where T : ITerminalStaticFactory
        => options.IsTcp
            ? T.CreateTcp(id, options.IpAddress!, options.Port, _loggerFactory)
            : T.CreateSerial(id, options.ComPortName!, options.BaudRate, _loggerFactory);
}

public static class TerminalFactoryDependencyInjectionExtensions
{
    /// <summary>
    /// Registers ITerminalFactory as a singleton.
    /// </summary>
    public static IServiceCollection AddTerminalFactory(this IServiceCollection services)
    {
        // TryAdd keeps any earlier ITerminalFactory registration, so calling this twice changes
        // nothing.
        services.TryAddSingleton<ITerminalFactory, TerminalFactory>();
        return services;
    }
}
