// Part of the replacement for the unserved Vchasno client library Kasa.Vchasno.Client: the request and
// response shapes the core uses, as JSON goes between this client and the register.
namespace Kasa.Vchasno.Client.Models
{
    /// <summary>Ok (0) is success; any other value is a refusal with its ErrorText.</summary>
    public enum ResultActions
    {
        Ok = 0,
        Error = 1,
    }

    public enum PaymentTypes
    {
        Cash = 0,
        Card = 2,
        Cashless = 3,
    }

    /// <summary>The register's answer; Tag names the request, so RepeatAsync can fetch it again.</summary>
    public class Response<T>
    {
        public ResultActions ResultAction { get; set; }
        public T? Info { get; set; }
        public string? Tag { get; set; }
        public string? ErrorText { get; set; }
    }
}

namespace Kasa.Vchasno.Client.Models.Requests
{
    public class Receipt
    {
        public decimal Sum { get; set; }
        public List<ReceiptPayment> Pays { get; set; } = [];
        public List<Good> Rows { get; set; } = [];
    }

    public record ReceiptPayment(PaymentTypes Type, decimal Sum);

    /// <summary>Discount is the row's whole discount, not per unit.</summary>
    public class Good
    {
        public string? Code { get; set; }
        public string? Name { get; set; }
        public decimal Price { get; set; }
        public decimal Count { get; set; }
        public decimal Discount { get; set; }
        public int TaxGroup { get; set; }
    }

    public record ServiceCash(decimal Sum, PaymentTypes Type);
}

namespace Kasa.Vchasno.Client.Models.Responses
{
    public class BaseInfoResponse
    {
    }

    public class DefaultInfoResponse : BaseInfoResponse
    {
    }

    public class ReportResponse : BaseInfoResponse
    {
    }

    public class ReceiptResponse : BaseInfoResponse
    {
        /// <summary>The fiscal number the register gave the receipt.</summary>
        public string? DocCode { get; set; }
        /// <summary>The link that checks the receipt.</summary>
        public string? Qr { get; set; }
    }

    public class FiscalRegisterStatusResponse : BaseInfoResponse
    {
        public decimal Safe { get; set; }
        /// <summary>Null while no shift is open.</summary>
        public DateTimeOffset? OpenedAt { get; set; }
    }
}
