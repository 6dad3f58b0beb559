/*
 * Reads the stored Configuration asynchronously, and the result may be null.
 */
using Ralsafen.Payment.Data.Entities;
using System.Threading;
using System.Threading.Tasks;

namespace Ralsafen.Payment.Core.Application.Modules.Settings
{
    public interface ISettingQueryService
    {
        Task<Configuration?> GetAsync(CancellationToken cancellationToken = default);
    }
}
