/*
 * Models the payload of a payment task built from a stored receipt: amounts split by payment
 * method, goods lines, receipt header fields and card-terminal transaction details.
 * PaymentTask.Create reads a Receipt entity and its Device and copies the header fields into a
 * GambitReceipt. It converts each receipt good into a GambitReceiptGood, derives the operation
 * kind through the GetKind extensions and picks the task status from the receipt's fiscal flags.
 * The terminal transaction, when present, is copied into a GambitPaymentInformation, and
 * ReceiptPayment supplies both the total and the text that Format shows.
 */
namespace Ralsafen.Payment.Data.Models
{
    using Ralsafen.Payment.Data.Entities;
    using Ralsafen.Payment.Data.Resources;
    using System.Text.Json.Serialization;

    /// <summary>
    /// Cash, Card and Cashless come through the constructor, while Online and Account are set
    /// afterwards; all five count toward Sum and the text form, and as record members all five take
    /// part in equality.
    /// </summary>
    public record ReceiptPayment(decimal Cash, decimal Card, decimal Cashless)
    {
        public decimal Online { get; set; }
        public decimal Account { get; set; }

        public override string ToString()
        {
            var parts = new List<string>();
            // Only strictly positive amounts are listed, each through its own localized format
            // string; zero or negative amounts are left out of the text but are still added into
            // the total.
            if (Cash > 0)
            {
                parts.Add(string.Format(Strings.cash_info, Cash));
            }
            if (Card > 0)
            {
                parts.Add(string.Format(Strings.card_info, Card));
            }
            if (Cashless > 0)
            {
                parts.Add(string.Format(Strings.cashless_info, Cashless));
            }
            if (Online > 0)
            {
                parts.Add(string.Format(Strings.online_info, Online));
            }
            if (Account > 0)
            {
                parts.Add(string.Format(Strings.account_info, Account));
            }
            // With two or more parts the texts are joined with '+' and followed by '=' and the
            // total to two decimals; for example, Cash 100 and Card 50.5 give both formatted parts
            // and then '=150.50'. A single part is returned alone, and no positive amount gives an
            // empty string.
            return (parts.Count > 1) ? $"{string.Join('+', parts)}={Cash + Card + Cashless + Online + Account:F2}" : string.Join('+', parts);
        }

        /// <summary>
        /// Adds all five amounts, including any negative ones.
        /// </summary>
        public decimal Sum => Cash + Card + Cashless + Online + Account;
    }

    public class GambitReceiptGood
    {
        public string Name { get; set; }
        public string Code { get; set; }
        public decimal Cost { get; set; }
        public GoodTaxCode Tax { get; set; }
        public decimal Count { get; set; }
        public string Barcode { get; set; }
        public string Uktzed { get; set; }
        public decimal Discount { get; set; }
        /// <summary>
        /// WhenWritingDefault drops this property from the JSON when it is 0, and Create maps a
        /// missing salepack id to 0, so that case is omitted.
        /// </summary>
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public int SalepackId { get; set; }
        public ReceiptPayment ReceiptPayment { get; set; }

        public override string ToString()
        {
            return $"[Name:{Name},Cost:{Cost},Count:{Count},Discount:{Discount}]";
        }
    }

    public static class GambitReceiptExtensions
    {
        public static PaymentOperationKind GetKind(this PosTransactionType type)
        {
            // Each known transaction type maps to its own operation kind, and any other value
            // falls to Unknonw.
            return type switch
            {
                PosTransactionType.Sale => PaymentOperationKind.Sale,
                PosTransactionType.Refound => PaymentOperationKind.Return,
                PosTransactionType.Cancel => PaymentOperationKind.Cancel,
                PosTransactionType.ForceCancel => PaymentOperationKind.ForceCancel,
                _ => PaymentOperationKind.Unknonw,
            };
        }

        public static PaymentOperationKind GetKind(this Receipt receipt)
        {
            // A receipt without a terminal transaction counts as Return when IsReturn is set and
            // as Sale otherwise. With a transaction, the kind comes from the transaction type and
            // IsReturn is not consulted. A null receipt matches no arm, so the switch expression
            // throws SwitchExpressionException.
            return receipt switch
            {
                { PosTransaction: null, IsReturn: true } => PaymentOperationKind.Return,
                { PosTransaction: null } => PaymentOperationKind.Sale,
                { } => receipt.PosTransaction.Type.GetKind()
            };
        }
    }

    public class GambitReceipt
    {
        public List<GambitReceiptGood> Goods { get; set; } = new();
        public bool IsReturn { get; set; }

        /// <summary>
        /// The default of a nullable Guid is null, so OperationId is written only when it has a
        /// value.
        /// </summary>
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public Guid? OperationId { get; set; }
        public ReceiptPayment ReceiptPayment { get; set; }

        public int PatientId { get; set; }

        public int? PreviousCheckId { get; set; }
        public int BookingId { get; set; }
        public string Email { get; set; }

        public string ReceiptFiscalNumber { get; set; }
        public int ContractorId { get; set; }

        public string DeviceId { get; set; }
        public string MerchantId { get; set; }
        public PaymentOperationKind Kind { get; set; }

        public GambitPaymentInformation OriginalPaymentInformation { get; set; }


    }

    public class GambitPaymentInformation
    {

        public GambitPaymentInformation()
        {

        }

        /// <summary>
        /// Runs the one-argument constructor first, so the device id passed here replaces the
        /// transaction's PosDeviceId.
        /// </summary>
        public GambitPaymentInformation(PosTransaction transaction, Guid deviceId) : this(transaction)
        {
            DeviceId = deviceId;
        }

        /// <summary>
        /// Copies the terminal transaction details. BankName and PaymentSystem are not filled here
        /// and stay null, Card takes the transaction amount, and Kind is mapped from the
        /// transaction type.
        /// </summary>
        public GambitPaymentInformation(PosTransaction transaction)
        {
            AuthCode = transaction.AuthorizeCode;
            CardNumber = transaction.CardNumber;
            Comission = transaction.Commision;

            Card = transaction.Amount;
            OwnerName = transaction.CardName;
            PosCheckNumber = transaction.CheckNumber;
            PosMerchId = transaction.MerchId;
            PosTerminalId = transaction.TerminalId;
            Rrn = transaction.Rrn;
            SignatureRequired = transaction.SignatureRequired;
            Kind = transaction.Type.GetKind();
            DeviceId = transaction.PosDeviceId;
            SessionNumber = transaction.SessionNumber;
            OperationId = transaction.OperationId;
        }

        public string AuthCode { get; set; }

        public string BankName { get; set; }

        public string CardNumber { get; set; }

        public decimal Comission { get; set; }

        public string OwnerName { get; set; }

        public string PaymentSystem { get; set; }

        public string PosCheckNumber { get; set; }

        public string PosMerchId { get; set; }

        public string PosTerminalId { get; set; }

        public string Rrn { get; set; }
        public bool SignatureRequired { get; set; }
        public decimal Card { get;  set; }
        public string SessionNumber { get; set; }
        public Guid? DeviceId { get; set; }
        public Guid? OperationId { get; set; }
        public PaymentOperationKind Kind { get; set; }
    }

    /// <summary>
    /// Receipt, cashier id, status and operation id are fixed at construction; the fiscal and
    /// terminal results below are settable afterwards.
    /// </summary>
    public record PaymentTask(
        GambitReceipt Receipt,
        int UserId,
        PaymentTaskStatus Status,
        Guid? OperationId = default)
    {
        public string DeviceSerialNumber { get; set; }
        public int? CheckId { get; set; }

        public string VchasnoId { get; set; }
        public string VchasnoReceiptKey { get; set; }
        public string QrCodeLink { get; set; }
        public string FiscalNumber { get; set; }

        public string Error { get; set; }
        public string ErrorDetails { get; set; }

        public int? ReceiptId { get; set; }

        public string DalsanorReceiptNumber { get; set; }

        public GambitPaymentInformation ResultPaymentInformation { get; set; }

        public string Format()
        {
            var result = new System.Text.StringBuilder();
            // Writes the receipt-number label and then CheckId. A null CheckId appends nothing and
            // leaves the label with a trailing space.
            result.Append(Strings.ReceiptNumber).Append(' ').Append(CheckId);
            // The payment text is added only when the receipt has a payment, preceded by a space.
            if (Receipt.ReceiptPayment != null)
            {
                result.Append(' ');
                result.Append(Receipt.ReceiptPayment?.ToString());
            }

            return result.ToString();
        }

        public static PaymentTask Create(Data.Entities.Receipt receipt, Data.Entities.Device device)
        {
            // The receipt's creator becomes the task's UserId.
            var cashier = receipt.CreatedById;
            // Receipts that lack a booking or a patient produce no task, and the caller gets null
            // despite the non-nullable return type.
            if (receipt.BookingId == null || receipt.PatientId == null)
            {
                return null!;
            }

            var taskReceipt = new GambitReceipt
            {
                Kind = receipt.GetKind(),
            };
            taskReceipt.BookingId = receipt.BookingId.GetValueOrDefault();
            // ContractorId falls back to 0 when the receipt has none.
            taskReceipt.ContractorId = receipt.ContractorId.GetValueOrDefault();
            // DeviceId takes the printer serial number of the given device, while
            // DeviceSerialNumber further down is copied from the receipt itself.
            taskReceipt.DeviceId = device.PrinterSerialNumber;
            taskReceipt.Email = receipt.Email;
            taskReceipt.IsReturn = receipt.IsReturn;
            taskReceipt.OperationId = receipt.OperationId;
            taskReceipt.PatientId = receipt.PatientId.GetValueOrDefault();
            taskReceipt.ReceiptPayment = receipt.Payment;

            // A null goods list becomes an empty list, so Goods is never null here.
            taskReceipt.Goods = receipt.ReceiptGoods?.ConvertAll(x => new GambitReceiptGood
            {
                Code = x.Code,
                Cost = x.Cost,
                Count = x.Count,
                Discount = x.Discount,
                Name = x.Name,
                Tax = x.Tax,
                Barcode = x.Barcode,
                SalepackId = x.SalepackId.GetValueOrDefault(),
                ReceiptPayment = x.ReceiptPayment,
                Uktzed = x.Uktzed
            }) ?? new List<GambitReceiptGood>(0);

            // The Fiscalled flag is tested first, so a receipt carrying both flags yields Success.
            // A receipt with neither flag throws InvalidOperationException while the constructor
            // arguments are evaluated, so no task is returned.
            return new PaymentTask(taskReceipt, cashier, receipt switch
            {
                _ when (receipt.Status & ReceiptSyncStatus.Fiscalled) == ReceiptSyncStatus.Fiscalled => PaymentTaskStatus.Success,
                _ when (receipt.Status & ReceiptSyncStatus.NotFiscalled) == ReceiptSyncStatus.NotFiscalled => PaymentTaskStatus.Error,
                _ => throw new InvalidOperationException()
            })
            {
                // Fiscal results are copied straight from the receipt. ResultPaymentInformation
                // stays null when the receipt has no terminal transaction.
                ReceiptId = receipt.Id,
                VchasnoId = receipt.VchasnoId,
                FiscalNumber = receipt.FiscalNumber,
                DalsanorReceiptNumber = receipt.DalsanorReceiptNumber,
                QrCodeLink = receipt.CheckUrl,
                CheckId = receipt.CheckId,
                DeviceSerialNumber = receipt.DeviceSerialNumber,
                ResultPaymentInformation = receipt.PosTransaction == null ? null : new GambitPaymentInformation(receipt.PosTransaction)
            };
        }
    }
}
