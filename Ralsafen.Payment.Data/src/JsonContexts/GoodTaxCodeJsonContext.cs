namespace Ralsafen.Payment.Data.JsonContexts
{
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::Ralsafen.Payment.Data.Models.GoodTaxCode))]
    internal partial class GoodTaxCodeJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext
    {
    }
}
