using Ralsafen.Dalsanor.Models.Common;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Ralsafen.Dalsanor.Models.Requests
{
    /// <summary>
    /// Serializes only the credentials, as plain "login" and "password" JSON fields.
    /// </summary>
    public record AuthorizedRequestData(
    [property: JsonPropertyName("login")] string Login,
    [property: JsonPropertyName("password")] string Password
);
}
