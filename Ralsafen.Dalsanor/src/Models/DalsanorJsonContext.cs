namespace Ralsafen.Dalsanor.Models
{
    using global::Ralsafen.Dalsanor.Models.Requests;
    using global::Ralsafen.Dalsanor.Models.Responses;
    using System.Text.Json.Serialization;

    /// <summary>
    /// Provides type metadata for System.Text.Json source generation; the build's generator writes its
    /// members from these attributes.
    /// </summary>
    [JsonSerializable(typeof(DalsanorRequest<LoginRequestData>))]
    [JsonSerializable(typeof(DalsanorRequest<AuthorizedRequestData>))]
    [JsonSerializable(typeof(DalsanorRequest<TransactionRequestData>))]
    [JsonSerializable(typeof(TransactionResponse))]
    [JsonSerializable(typeof(BaseDalsanorResponse))]
    [JsonSerializable(typeof(DalsanorLoginResponse))]
    [JsonSerializable(typeof(DalsanorShiftInfoResponse))]
    [JsonSerializable(typeof(DalsanorAccountInfoResponse))]
    internal partial class DalsanorJsonContext : JsonSerializerContext
    {
    }
}
