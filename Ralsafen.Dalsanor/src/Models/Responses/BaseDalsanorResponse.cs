/*
 * These are the response shapes deserialized from the service's JSON. Every response type here
 * derives from BaseDalsanorResponse, so each one carries an integer code and a message alongside
 * its own fields. Account info nests its fields under data, while the login, shift and transaction
 * responses keep theirs at the top level.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Ralsafen.Dalsanor.Models.Responses
{

    public class BaseDalsanorResponse
    {
        /// <summary>
        /// This is a plain int, so a missing code deserializes as 0 rather than failing.
        /// </summary>
        [JsonPropertyName("code")]
        public int Code
        { get; set; }

        [JsonPropertyName("message")]
        public string Message { get; set; }
    }

    public class DalsanorAccountInfoData
    {
        [JsonPropertyName("cashbox_factory_number")]
        public string CashboxFactoryNumber { get; set; }

        [JsonPropertyName("cashbox_tax_number")]
        public string CashboxTaxNumber { get; set; }

        [JsonPropertyName("cashregister_factory_number")]
        public string CashregisterFactoryNumber { get; set; }

        [JsonPropertyName("cashregister_model")]
        public string CashregisterModel { get; set; }

        [JsonPropertyName("company_name")]
        public string CompanyName { get; set; }

        [JsonPropertyName("company_tax_number")]
        public string CompanyTaxNumber { get; set; }

        [JsonPropertyName("firmware_version")]
        public string FirmwareVersion { get; set; }

        /// <summary>
        /// Unlike the int fields in TransactionResponse, this is nullable, so a JSON null here
        /// deserializes to null instead of throwing.
        /// </summary>
        [JsonPropertyName("last_doc_number")]
        public int? LastDocNumber { get; set; }

        [JsonPropertyName("object_address")]
        public string ObjectAddress { get; set; }

        [JsonPropertyName("object_name")]
        public string ObjectName { get; set; }

        [JsonPropertyName("object_tax_number")]
        public string ObjectTaxNumber { get; set; }

        [JsonPropertyName("qr_code_url")]
        public string QrCodeUrl { get; set; }

        [JsonPropertyName("state")]
        public string State { get; set; }

        /// <summary>
        /// These timestamps are nullable DateTimeOffset values, which System.Text.Json parses from
        /// ISO 8601 strings, so any other text format fails deserialization.
        /// </summary>
        [JsonPropertyName("last_online_time")]
        public DateTimeOffset? LastOnlineTime { get; set; }

        [JsonPropertyName("not_after")]
        public DateTimeOffset? NotAfter { get; set; }

        [JsonPropertyName("not_before")]
        public DateTimeOffset? NotBefore { get; set; }
    }

    public class DalsanorAccountInfoResponse : BaseDalsanorResponse
    {

        [JsonPropertyName("data")]
        public DalsanorAccountInfoData Data { get; set; }
    }

    public class DalsanorLoginResponse : BaseDalsanorResponse
    {

        [JsonPropertyName("access_token")]
        public string AccessToken
        { get; set; }
    }

    public class DalsanorShiftInfoResponse : BaseDalsanorResponse
    {
        [JsonPropertyName("desc")]
        public string Desc { get; set; }

        /// <summary>
        /// This is parsed as a JSON boolean, so a string or number here makes deserialization
        /// throw.
        /// </summary>
        [JsonPropertyName("shiftStatus")]
        public bool ShiftStatus { get; set; }

        [JsonPropertyName("serial")]
        public string Serial { get; set; }

        /// <summary>
        /// Unlike the DateTimeOffset fields of account info, this is kept as raw text, so any time
        /// format is accepted.
        /// </summary>
        [JsonPropertyName("shift_open_time")]
        public string ShiftOpenTime { get; set; }
    }

    public class TransactionResponse : BaseDalsanorResponse
    {
        /// <summary>
        /// These ints are non-nullable: an absent value reads as 0, and a JSON null throws.
        /// </summary>
        [JsonPropertyName("document_number")]
        public int DocumentNumber { get; set; }

        [JsonPropertyName("long_id")]
        public string LongId { get; set; }

        [JsonPropertyName("short_id")]
        public string ShortId { get; set; }

        [JsonPropertyName("shift_document_number")]
        public int ShiftDocumentNumber { get; set; }
    }
}
