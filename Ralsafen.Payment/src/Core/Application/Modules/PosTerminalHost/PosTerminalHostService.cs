/*
 * Builds the POS terminal list from the devices given by the devices query service. Devices that
 * share a printer type and connection endpoint are collapsed into one entry, and each remaining
 * device is mapped to a DTO. The private comparer defines what counts as the same endpoint.
 */
using Ralsafen.Payment.Core.Application.Queries.Devices;
using Ralsafen.Payment.Data;
using Ralsafen.Payment.Data.Entities;
using Microsoft.EntityFrameworkCore;

namespace Ralsafen.Payment.Core.Application.Modules.PosTerminalHost;

public class PosTerminalHostService : IPosTerminalHostService
{
    private readonly IDbContextFactory<PaymentDatabaseContext> _factory;
    private readonly IDevicesQueryService _devicesQueryService;

    public PosTerminalHostService(
        IDbContextFactory<PaymentDatabaseContext> factory,
        IDevicesQueryService devicesQueryService)
    {
        _factory = factory;
        _devicesQueryService = devicesQueryService;
    }

    public async Task<PosTerminalHost> GetHostAsync(CancellationToken cancellationToken = default)
    {
        var devices = await _devicesQueryService.GetPosTerminalsAsync(cancellationToken);

        return new PosTerminalHost
        {
            PosTerminals = devices.Distinct(new DeviceComparator())
                .Select(x =>
                {
                    return new PosTerminalDto
                    {
                        Id = x.UniqId,
                        Name = x.Name,
                        SerialNumber = x.PrinterSerialNumber,
                    };
                })
                .ToList()
        };
    }

    private class DeviceComparator : IEqualityComparer<Device>
    {
        public bool Equals(Device x, Device y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }

            if (x == null || y == null)
            {
                return false;
            }

            // Serial devices match on COM port and speed, and TCP devices on IP and port. Any
            // other connection type never equals another instance, so such devices are all kept.
            // Example: two TCP devices of one printer type at the same IP on port 9100 collapse
            // into one.
            return x.ConnectionType == y.ConnectionType
                && x.PrinterType == y.PrinterType
                && x switch
                {
                    { ConnectionType: ConnectionType.Serial } => x.ComPortName == y.ComPortName && x.PortSpeed == y.PortSpeed,
                    { ConnectionType: ConnectionType.Tcp } => x.IpAddress == y.IpAddress && x.Port == y.Port,
                    _ => false
                };
        }

        public int GetHashCode(Device obj)
        {
            // ConnectionType is left out of the hash. Equal devices always share it and so take
            // the same branch, and Equals still separates devices whose hashes collide.
            return obj.ConnectionType == ConnectionType.Tcp
                ? HashCode.Combine(obj.PrinterType, obj.IpAddress, obj.Port)
                : HashCode.Combine(obj.PrinterType, obj.ComPortName, obj.PortSpeed);
        }
    }
}
