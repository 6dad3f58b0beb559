using System.Collections.Concurrent;
using System.IO.Ports;
using System.Net.NetworkInformation;
using Ralsafen.Payment.Core.Application.Queries.Devices;
using Ralsafen.Payment.Core.Extensions;
using Ralsafen.POS;

namespace Ralsafen.Payment.Core.Application.PosProviders;

/// <summary>
/// The program's terminals, one per terminal device, made on first use and disposed when removed.
/// </summary>
public sealed class PosProviderAccessor(IDevicesQueryService devicesQueryService, ITerminalFactory terminalFactory) : IPosProviderAccessor
{
    private readonly ConcurrentDictionary<int, ITerminal> _terminals = new();
    private readonly SemaphoreSlim _creating = new(1, 1);

    public ITerminal? Get(int id) => _terminals.TryGetValue(id, out var terminal) ? terminal : null;

    public IEnumerable<KeyValuePair<int, ITerminal>> GetAll() => _terminals;

    /// <summary>
    /// Null when the device does not exist or its terminal can't be made (no protocol for it, its
    /// port taken).
    /// </summary>
    public async ValueTask<ITerminal?> GetOrCreateAsync(int id, CancellationToken cancellationToken = default)
    {
        if (Get(id) is { } cached)
            return cached;
        await _creating.WaitAsync(cancellationToken);
        try
        {
            if (Get(id) is { } created)
                return created;
            var device = await devicesQueryService.GetByIdAsync(id, cancellationToken);
            if (device is null)
                return null;
            var terminal = device.CreateTerminal(terminalFactory);
            _terminals[id] = terminal;
            return terminal;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            Log.Warning(ex, "Terminal {Id} can not be made", id);
            return null;
        }
        finally
        {
            _creating.Release();
        }
    }

    public void Remove(Device device) => Remove(device.Id);

    public void Remove(int device)
    {
        if (_terminals.TryRemove(device, out var terminal))
            terminal.Dispose();
    }

    public void Clear()
    {
        foreach (var id in _terminals.Keys.ToList())
            Remove(id);
    }

    /// <summary>
    /// A COM port must exist on this machine; an IP address must answer a ping.
    /// </summary>
    public async ValueTask<bool> VerifyConnection(Device device)
    {
        if (device.ConnectionType == ConnectionType.Serial)
            return SerialPort.GetPortNames().Contains(device.ComPortName);
        try
        {
            using var ping = new Ping();
            return (await ping.SendPingAsync(device.IpAddress!, 2000)).Status == IPStatus.Success;
        }
        catch (Exception)
        {
            return false;
        }
    }

    public void Dispose()
    {
        Clear();
        _creating.Dispose();
    }
}
