using System.Text.Json.Serialization;

namespace Ralsafen.Dalsanor.Models.Responses
{
    public record DalsanorLoginResponse(
        [property: JsonPropertyName("result")] bool Result,
        [property: JsonPropertyName("token")] string? Token,
        [property: JsonPropertyName("message")] string Message,
        [property: JsonPropertyName("code")] int? Code) : BaseDalsanorResponse(Result, Message)
    {
        /// <summary>
        /// A true result with an empty or missing token still counts as failure.
        /// </summary>
        public bool Success => Result && !string.IsNullOrEmpty(Token);
    }
}
