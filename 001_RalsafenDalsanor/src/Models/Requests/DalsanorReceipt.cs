using System.Text.Json.Serialization;

namespace Ralsafen.Dalsanor.Models.Requests
{
    /// <summary>
    /// VatPercent is a whole percent, and VatSum is decimal so money amounts stay exact.
    /// </summary>
    public record DalsanorVATAmount(
        [property: JsonPropertyName("VatPercent")] int VatPercent,
        [property: JsonPropertyName("VatSum")] decimal VatSum
    );

    /// <summary>
    /// Field names are PascalCase, unlike the receipt's camelCase ones. Nullable fields are still
    /// written, as JSON null, when unset.
    /// </summary>
    public record DalsanorReceiptGood(
        [property: JsonPropertyName("GoodCode")] string GoodCode,
        [property: JsonPropertyName("GoodName")] string GoodName,
        [property: JsonPropertyName("ClassCode")] string? ClassCode,
        [property: JsonPropertyName("ClassName")] string ClassName,
        [property: JsonPropertyName("Count")] decimal Count,
        [property: JsonPropertyName("Price")] decimal Price,
        [property: JsonPropertyName("Sum")] decimal Sum,
        [property: JsonPropertyName("VatPercent")] int VatPercent,
        [property: JsonPropertyName("VatSum")] decimal VatSum,
        [property: JsonPropertyName("DiscountPercent")] int DiscountPercent,
        [property: JsonPropertyName("DiscountSum")] decimal DiscountSum,
        [property: JsonPropertyName("RowNumber")] int RowNumber,
        [property: JsonPropertyName("IsStorno")] bool IsStorno,
        [property: JsonPropertyName("ExtendedGoodData")] string? ExtendedGoodData,
        [property: JsonPropertyName("PackageCode")] string? PackageCode,
        [property: JsonPropertyName("RequestFiscal")] int? RequestFiscal,
        [property: JsonPropertyName("LumpSumTax")] decimal? LumpSumTax,
        [property: JsonPropertyName("AdvanceTax")] decimal? AdvanceTax,
        [property: JsonPropertyName("TaxNDS")] decimal? TaxNDS,
        [property: JsonPropertyName("SalesTax")] decimal? SalesTax,
        [property: JsonPropertyName("SpecialTax")] decimal? SpecialTax
    );

    /// <summary>
    /// Property names mix camelCase and snake_case, and each must match the service exactly.
    /// </summary>
    public record DalsanorReceipt
    {
        /// <summary>
        /// This default is sent unless the caller sets a cashier.
        /// </summary>
        [JsonPropertyName("cashier")]
        public string Cashier { get; set; } = "123456789";

        /// <summary>
        /// ISO 4217 code for the Uzbek sum, the default currency.
        /// </summary>
        [JsonPropertyName("currency")]
        public string Currency { get; set; } = "UZS";

        /// <summary>
        /// All sums are decimal, so they serialize without binary rounding.
        /// </summary>
        [JsonPropertyName("sum")]
        public decimal Sum { get; set; }

        [JsonPropertyName("cashSum")]
        public decimal CashSum { get; set; }

        [JsonPropertyName("cashlessSum")]
        public decimal CashlessSum { get; set; }

        [JsonPropertyName("prepaymentSum")]
        public decimal PrepaymentSum { get; set; }

        [JsonPropertyName("creditSum")]
        public decimal CreditSum { get; set; }

        [JsonPropertyName("bonusSum")]
        public decimal BonusSum { get; set; }

        [JsonPropertyName("incomingSum")]
        public decimal IncomingSum { get; set; }

        [JsonPropertyName("vatAmounts")]
        public List<DalsanorVATAmount> VatAmounts { get; set; } = new List<DalsanorVATAmount>();

        [JsonPropertyName("items")]
        public List<DalsanorReceiptGood> Items { get; set; } = new List<DalsanorReceiptGood>();

        /// <summary>
        /// Omitted from the JSON when null, and the same applies to the two refund fields below.
        /// </summary>
        [JsonPropertyName("parentDocument")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public string? ParentDocument { get; set; }

        [JsonPropertyName("refund_document_number")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public string? RefundDocumentNumber { get; set; }

        [JsonPropertyName("refund_short_document_id")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public string? RefundShortDocumentId { get; set; }
    }
}
