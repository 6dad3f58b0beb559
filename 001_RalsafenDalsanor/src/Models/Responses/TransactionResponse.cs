using System.Text.Json.Serialization;

namespace Ralsafen.Dalsanor.Models.Responses
{
    /// <summary>
    /// Omitted optional fields deserialize as null.
    /// </summary>
    public record TransactionResponse(
        [property: JsonPropertyName("result")] bool Result,
        [property: JsonPropertyName("message")] string Message,
        [property: JsonPropertyName("queueId")] string? QueueId = null,
        [property: JsonPropertyName("queueDate")] DateTime? QueueDate = null,
        [property: JsonPropertyName("fiscalInfo")] FiscalInfo? FiscalInfo = null
    ) : BaseDalsanorResponse(Result, Message)
    {
        /// <summary>
        /// Success also requires a non-empty queue id.
        /// </summary>
        public bool Success => Result && !string.IsNullOrEmpty(QueueId);
    }
}
