using Ralsafen.Dalsanor.Models.Common;
using System.Text.Json.Serialization;

namespace Ralsafen.Dalsanor.Models.Requests
{
    /// <summary>
    /// MachineNumber is a string here, so it is written as a JSON string.
    /// </summary>
    public record LoginRequestData(
    [property: JsonPropertyName("login")] string Login,
    [property: JsonPropertyName("password")] string Password,
    [property: JsonPropertyName("machineNumber")] string MachineNumber
);
}
