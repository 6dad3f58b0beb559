/*
 * Login credentials and the machine number, serialized under the keys login, password and
 * machineNumber.
 */
using System.Text.Json.Serialization;

namespace Ralsafen.Dalsanor.Models.Requests
{
    public record MachineInfo(
        [property: JsonPropertyName("login")] string Login,
        [property: JsonPropertyName("password")] string Password,
        [property: JsonPropertyName("machineNumber")]
        int MachineNumber
    );
}
