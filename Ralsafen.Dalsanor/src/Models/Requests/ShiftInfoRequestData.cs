/*
 * Shift information request payload carrying only the inn value.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Ralsafen.Dalsanor.Models.Requests
{
    public record ShiftInfoRequestData(
    [property: JsonPropertyName("inn")] string Inn
);
}
