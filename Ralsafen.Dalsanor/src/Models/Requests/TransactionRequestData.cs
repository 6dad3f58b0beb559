/*
 * Defines the sale and money-back document kinds and the body for authorized transaction requests,
 * which adds receipt data under tokenData and an optional int_ref.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Ralsafen.Dalsanor.Models.Requests
{
    public enum DocumentType
    {
        Sale = 0,
        MoneyBack = 1,
    }


    public class TransactionRequestData : AuthorizedRequestData
    {
        public TransactionRequestData(string accessToken, DalsanorChecktype checktype) : base(accessToken, checktype)
        {
        }

        /// <summary>
        /// Left out of the JSON when null rather than sent as null.
        /// </summary>
        [JsonPropertyName("int_ref")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public string IntRef
        { get; init; }

        [JsonPropertyName("tokenData")]
        public DalsanorReceiptData TokenData
        { get; init; }
    }

}
