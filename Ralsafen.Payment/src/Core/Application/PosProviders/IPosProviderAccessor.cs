/*
 * Keeps ITerminal instances keyed by integer id. Callers can look one up, list all, create one on
 * demand, remove one by Device or id, clear all, or verify a device's connection; the accessor
 * itself is disposable.
 */
using Ralsafen.Payment.Data.Entities;
using Ralsafen.POS;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Ralsafen.Payment.Core.Application.PosProviders
{
    public interface IPosProviderAccessor : IDisposable
    {
        void Clear();
        ITerminal? Get(int id);
        IEnumerable<KeyValuePair<int, ITerminal>> GetAll();
        ValueTask<ITerminal?> GetOrCreateAsync(int id, CancellationToken cancellationToken = default);
        void Remove(Device device);
        void Remove(int device);
        ValueTask<bool> VerifyConnection(Device device);
    }
}
