/*
 * Returns a page of ReportDto records, optionally filtered by driver id. The page number defaults
 * to 1 and the page size to 50.
 */
using Ralsafen.Payment.Data.Entities;
using Ralsafen.Payment.Data.Models;
using Microsoft.EntityFrameworkCore;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Ralsafen.Payment.Core.Application.Modules.Reports
{
    public interface IReportQueryService
    {
        Task<List<ReportDto>> GetAllAsync(
            int? driverId = null,
            int page = 1,
            int size = 50,
            CancellationToken cancellationToken = default);
    }
}
