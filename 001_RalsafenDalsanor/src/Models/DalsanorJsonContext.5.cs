using Ralsafen.Dalsanor.Models.Requests;
using Ralsafen.Dalsanor.Models.Responses;


using System.Text.Json;
using System.Text.Json.Serialization;
namespace Ralsafen.Dalsanor.Models
{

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
