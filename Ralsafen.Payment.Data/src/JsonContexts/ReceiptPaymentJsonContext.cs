using System.Text.Json.Serialization;
using Ralsafen.Payment.Data.Models;

namespace Ralsafen.Payment.Data.JsonContexts;

[JsonSerializable(typeof(ReceiptPayment))]
internal partial class ReceiptPaymentJsonContext : JsonSerializerContext
{
}
