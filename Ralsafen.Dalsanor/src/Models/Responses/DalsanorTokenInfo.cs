/*
 * Token information read from a response: shift id, subscription end date and the list of
 * subscription access entries.
 */
using System.Text.Json.Serialization;

namespace Ralsafen.Dalsanor.Models.Responses
{
    public record DalsanorTokenInfo(
        [property: JsonPropertyName("shiftId")] int ShiftId,
        [property: JsonPropertyName("subs_end_date")] DateTime SubscriptionEndDate,
        [property: JsonPropertyName("subs_access")] List<string> SubscriptionAccess
    );
}
