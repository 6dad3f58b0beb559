using System.Text.Json.Serialization;
namespace Ralsafen.Dalsanor.Models.Responses
{
    /// <summary>
    /// result and message go to BaseDalsanorResponse. The three info blocks are null when the
    /// service omits them.
    /// </summary>
    public record DalsanorAccountInfoResponse(
        [property: JsonPropertyName("result")] bool Result,
        [property: JsonPropertyName("message")] string Message,
        [property: JsonPropertyName("walletNumber")] string WalletNumber,
        [property: JsonPropertyName("natPersonInfo")] NatPersonInfo? NatPersonInfo,
        [property: JsonPropertyName("legalPersonInfo")] LegalPersonInfo? LegalPersonInfo,
        [property: JsonPropertyName("walletData")] WalletData? WalletData) : BaseDalsanorResponse(Result, Message);
    /// <summary>
    /// On .NET 8 the serializer does not enforce non-nullable strings, so absent fields still
    /// arrive as null.
    /// </summary>
    public record NatPersonInfo(
        [property: JsonPropertyName("trc")] string Trc,
        [property: JsonPropertyName("inn")] string Inn,
        [property: JsonPropertyName("natpersonPassportSeriesNumber")] string NatpersonPassportSeriesNumber,
        [property: JsonPropertyName("natpersonPinfl")] string NatpersonPinfl,
        [property: JsonPropertyName("natpersonName")] string NatpersonName,
        [property: JsonPropertyName("natpersonFathername")] string NatpersonFathername,
        [property: JsonPropertyName("natpersonSurname")] string NatpersonSurname);
    /// <summary>
    /// Only LegalPersonName is marked nullable, yet any of these may be null if omitted.
    /// </summary>
    public record LegalPersonInfo(
        [property: JsonPropertyName("trc")] string Trc,
        [property: JsonPropertyName("inn")] string Inn,
        [property: JsonPropertyName("legalPersonName")] string? LegalPersonName,
        [property: JsonPropertyName("legalPersonOkonh")] string LegalPersonOkonh,
        [property: JsonPropertyName("legalPersonBranchConsumerId")] string LegalPersonBranchConsumerId,
        [property: JsonPropertyName("legalPersonSourceConsumerId")] string LegalPersonSourceConsumerId,
        [property: JsonPropertyName("legalPersonMarchConsumerId")] string LegalPersonMarchConsumerId);
    /// <summary>
    /// Repeats walletNumber, which also appears at the top level of the response.
    /// </summary>
    public record WalletData(
        [property: JsonPropertyName("walletNumber")] string WalletNumber,
        [property: JsonPropertyName("walletUsageType")] string WalletUsageType,
        [property: JsonPropertyName("walletLocationCountry")] string WalletLocationCountry);
}
