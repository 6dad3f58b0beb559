using Shared.Config;
using System.Text.Json.Serialization;
using System.Threading.Channels;

namespace Ralsafen.Dalsanor.Models.Requests
{
    /// <summary>
    /// Unset login and password are written as JSON null, and MachineNumber defaults to "1".
    /// </summary>
    public record TransactionRequestData(
        [property: JsonPropertyName("data")] DalsanorCheckData Data,
        [property: JsonPropertyName("login")] string? Login = null,
        [property: JsonPropertyName("password")] string? Password = null,
        [property: JsonPropertyName("machineNumber")] string? MachineNumber = "1"
    );
}
