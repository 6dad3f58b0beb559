/*
 * Holds the params object of a terminal message, with one string property per JSON field and the
 * JSON names given explicitly. Every field is a string, so a JSON number or object in any of them
 * makes deserialization throw, and Privat24MessagePipe then drops the whole frame. With the pipe's
 * options, a field left null is omitted when the object is sent. When a message is read, the names
 * must match case-sensitively. IsBusy is the only logic here. Privat24TransactionMessageResult
 * uses it to flag busy replies.
 */
using System.Text.Json.Serialization;

namespace Ralsafen.POS.Privat24.Tcp;

public class Privat24MessageData: ITerminalVersionResponse
{
    [JsonPropertyName("amount")] public string Amount { get; set; }

    [JsonPropertyName("discount")] public string Discount { get; set; }

    [JsonPropertyName("merchantId")] public string MerchantId { get; set; }

    [JsonPropertyName("subMerchant")] public string SubMerchant { get; set; } // Sub-merchant name

    [JsonPropertyName("facepay")] public string Facepay { get; set; }

    [JsonPropertyName("approvalCode")] public string ApprovalCode { get; set; } // Authorization Code

    [JsonPropertyName("captureReference")] public string CaptureReference { get; set; } // Processing Reference

    [JsonPropertyName("cardExpiryDate")] public string CardExpiryDate { get; set; } // Expiry Date (Card Expiry Date)

    [JsonPropertyName("cardHolderName")] public string CardHolderName { get; set; } // Chip cardholder (for EMV)

    [JsonPropertyName("date")] public string Date { get; set; }

    [JsonPropertyName("hstFld63Sf89")] public string HstFld63Sf89 { get; set; } // Host-ECR State Control

    [JsonPropertyName("invoiceNumber")] public string InvoiceNumber { get; set; }

    [JsonPropertyName("issuerName")] public string IssuerName { get; set; }

    [JsonPropertyName("merchant")] public string Merchant { get; set; } // Merchant

    [JsonPropertyName("pan")] public string Pan { get; set; } // Masked PAN

    [JsonPropertyName("posConditionCode")] public string PosConditionCode { get; set; } // POS Condition Code

    [JsonPropertyName("posEntryMode")] public string PosEntryMode { get; set; } // Entry Mode

    [JsonPropertyName("processingCode")] public string ProcessingCode { get; set; } // Processing Code

    [JsonPropertyName("receipt")] public string Receipt { get; set; } // Merchant Receipt

    [JsonPropertyName("code")] public string Code { get; set; }

    [JsonPropertyName("responseCode")] public string ResponseCode { get; set; } // Response Code

    [JsonPropertyName("rrn")] public string Rrn { get; set; } // RRN Retrieval Reference Number

    [JsonPropertyName("rrnExt")] public string RrnExt { get; set; } // Extended RRN Retrieval Reference Number

    [JsonPropertyName("terminalId")] public string TerminalId { get; set; }

    [JsonPropertyName("time")] public string Time { get; set; }

    [JsonPropertyName("track1")] public string Track1 { get; set; }

    [JsonPropertyName("signVerif")] public string SignVerif { get; set; }

    [JsonPropertyName("txnType")] public string TxnType { get; set; }

    [JsonPropertyName("trnStatus")] public string TrnStatus { get; set; } // Trs status

    [JsonPropertyName("adv")] public string Adv { get; set; }

    [JsonPropertyName("adv2p")] public string Adv2p { get; set; }

    [JsonPropertyName("bankAcquirer")] public string BankAcquirer { get; set; }

    [JsonPropertyName("paymentSystem")] public string PaymentSystem { get; set; }

    [JsonPropertyName("version")] public string Version { get; set; }

    [JsonPropertyName("msgType")] public string MessageType { get; set; } // Service Message Type

    /// <summary>
    /// The comparison ignores case, so msgType values such as deviceBusy or DEVICEBUSY both count
    /// as busy; a null msgType gives false.
    /// </summary>
    public bool IsBusy()
    {
        return string.Equals(MessageType, "deviceBusy", StringComparison.OrdinalIgnoreCase);
    }
}
