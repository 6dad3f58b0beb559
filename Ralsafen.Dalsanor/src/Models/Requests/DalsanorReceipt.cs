/*
 * Models the JSON body for creating a fiscal document. DalsanorReceiptData carries a fixed
 * operation name and version and wraps DalsanorReceiptParameters, which pairs a doc_type string
 * with a DalsanorReceipt. The receipt holds totals split by payment type, VAT amounts per rate and
 * item lines, plus refund references that are left out of the JSON while null. DalsanorRequest<T>
 * wraps other request payloads under a requestData key.
 */
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Ralsafen.Dalsanor.Models.Requests
{
    /// <summary>
    /// The converter writes the currency by member name, so AZN appears in JSON as the string
    /// "AZN", not as 0.
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter<DalsanorCurrency>))]
    public enum DalsanorCurrency
    {
        AZN
    }

    public class DalsanorReceipt
    {
        [JsonPropertyName("cashier")]
        public string Cashier
        { get; set; }

        /// <summary>
        /// A plain string, not DalsanorCurrency, so any text is accepted; it defaults to "AZN".
        /// </summary>
        [JsonPropertyName("currency")]
        public string Currency
        { get; set; } = "AZN";

        [JsonPropertyName("sum")]
        public decimal Sum
        { get; set; }

        [JsonPropertyName("cashSum")]
        public decimal CashSum
        { get; set; }

        [JsonPropertyName("cashlessSum")]
        public decimal CashlessSum
        { get; set; }

        [JsonPropertyName("prepaymentSum")]
        public decimal PrepaymentSum
        { get; set; }

        [JsonPropertyName("creditSum")]
        public decimal CreditSum
        { get; set; }

        [JsonPropertyName("bonusSum")]
        public decimal BonusSum
        { get; set; }

        [JsonPropertyName("incomingSum")]
        public decimal IncomingSum
        { get; set; }

        /// <summary>
        /// Both lists start empty, so an unfilled receipt serializes them as [] instead of null.
        /// </summary>
        [JsonPropertyName("vatAmounts")]
        public List<DalsanorVATAmount> VatAmounts
        { get; set; } = [];

        [JsonPropertyName("items")]
        public List<DalsanorReceiptGood> Items
        { get; set; } = [];


        /// <summary>
        /// These three reference fields are dropped from the output when null, so a sale receipt
        /// that leaves them unset sends none of these keys.
        /// </summary>
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        [JsonPropertyName("parentDocument")]
        public string ParentDocument
        { get; set; }
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        [JsonPropertyName("refund_document_number")]
        public string RefundDocumentNumber
        { get; set; }

        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        [JsonPropertyName("refund_short_document_id")]
        public string RefundShortDocumentId
        { get; set; }
    }

    /// <summary>
    /// The defaults fill operationId with "createDocument" and version with 1, so a caller normally
    /// sets only Parameters; left unset, Parameters is written as null.
    /// </summary>
    public class DalsanorReceiptData
    {
        [JsonPropertyName("operationId")]
        public string OperationId
        { get; set; } = "createDocument";

        [JsonPropertyName("version")]
        public int Version
        { get; set; } = 1;

        [JsonPropertyName("parameters")]
        public DalsanorReceiptParameters Parameters
        { get; set; }
    }

    public class DalsanorReceiptGood
    {
        /// <summary>
        /// ItemName and ItemCode are required members, so any object initializer that omits either
        /// one fails to compile.
        /// </summary>
        [JsonPropertyName("itemName")]
        public required string ItemName
        { get; set; }

        [JsonPropertyName("itemCodeType")]
        public ItemCodeType ItemCodeType
        { get; set; }

        [JsonPropertyName("itemCode")]
        public required string ItemCode
        { get; set; }

        [JsonPropertyName("itemQuantityType")]
        public ItemQuantityType ItemQuantityType
        { get; set; }

        [JsonPropertyName("itemQuantity")]
        public double ItemQuantity
        { get; set; }

        [JsonPropertyName("itemPrice")]
        public decimal ItemPrice
        { get; set; }

        [JsonPropertyName("itemSum")]
        public decimal ItemSum
        { get; set; }

        /// <summary>
        /// An item that does not set a rate is sent with an 18 percent VAT rate.
        /// </summary>
        [JsonPropertyName("itemVatPercent")]
        public double ItemVatPercent
        { get; set; } = 18;

        [JsonPropertyName("discount")]
        public decimal Discount
        { get; set; }
    }
    public class DalsanorReceiptParameters
    {
        public DalsanorReceiptParameters(DocumentType docType)
        {
            // Only DocumentType.Sale maps to "sale"; every other value, including one cast from an
            // undefined number, becomes "money_back".
            this.DocType =
                docType switch
                {
                    DocumentType.Sale => "sale",
                    _ => "money_back",
                };
        }


        [JsonPropertyName("doc_type")]
        public string DocType
        { get; set; }

        [JsonPropertyName("data")]
        public DalsanorReceipt Data
        { get; set; }
    }

    internal static class DalsanorRequest {
        /// <summary>
        /// This non-generic helper lets the compiler infer T from the argument, so
        /// DalsanorRequest.Create(data) replaces DalsanorRequest&lt;X&gt;.Create(data).
        /// </summary>
        public static DalsanorRequest<T> Create<T>(T requestData) where T : BaseDalsanorRequestData
        {
            return new(requestData);
        }
    }

    public class DalsanorRequest<T> where T : BaseDalsanorRequestData
    {
        [JsonPropertyName("requestData")]
        public T RequestData
        { get; set; }

        public DalsanorRequest(T requestData)
        {
            this.RequestData = requestData;
        }
        /// <summary>
        /// Here T must be written out, because a static member of a generic type cannot infer it.
        /// </summary>
        public static DalsanorRequest<T> Create(T requestData)
        {
            return new(requestData);
        }
    }

    /// <summary>
    /// Immutable value type; the JsonConstructor attribute matches the vatSum and vatPercent
    /// parameters to the properties so deserialization can set them.
    /// </summary>
    public readonly struct DalsanorVATAmount
    {
        [JsonPropertyName("vatSum")]
        public decimal VatSum { get; }

        [JsonPropertyName("vatPercent")]
        public double VatPercent { get; }

        [JsonConstructor]
        public DalsanorVATAmount(decimal vatSum, double vatPercent = 18)
        {
            VatSum = vatSum;
            VatPercent = vatPercent;
        }
    }
}
