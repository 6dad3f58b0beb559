/*
 * Saves settings given as a URI string and a language string, asynchronously and with optional
 * cancellation.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Ralsafen.Payment.Core.Application.Modules.Settings
{
    public interface ISettingsCommandService
    {
        Task SaveSettingsAsync(string uri, string language, CancellationToken cancellationToken = default);
    }
}
