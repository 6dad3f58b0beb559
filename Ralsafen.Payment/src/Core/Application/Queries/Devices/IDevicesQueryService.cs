/*
 * Reads Device records: all of them, one by id, or the lists returned by GetPosTerminalsAsync and
 * GetRroAsync.
 */
using Ralsafen.Payment.Data;
using Ralsafen.Payment.Data.Entities;
using Ralsafen.Payment.Services;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Ralsafen.Payment.Core.Application.Queries.Devices
{
    public interface IDevicesQueryService
    {
        Task<List<Device>> GetAllAsync(CancellationToken cancellationToken = default);
        /// <summary>
        /// Lookups by int id or by Guid id may both return null.
        /// </summary>
        Task<Device?> GetByIdAsync(int id, CancellationToken cancellationToken = default);
        Task<Device?> GetByIdAsync(Guid id, CancellationToken cancellationToken = default);
        Task<List<Device>> GetPosTerminalsAsync(CancellationToken cancellationToken = default);
        Task<List<Device>> GetRroAsync(CancellationToken cancellationToken = default);
    }
}
