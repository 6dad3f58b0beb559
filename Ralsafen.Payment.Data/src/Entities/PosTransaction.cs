/*
 * Data record for one POS terminal transaction, holding the terminal's reply fields and an
 * optional link to the Receipt it belongs to.
 */
using System;
using Ralsafen.Payment.Data.Models;

namespace Ralsafen.Payment.Data.Entities;

public class PosTransaction
{
	#region Properties
		// Key
		public int Id { get; set; }

		// Main
		public DateTimeOffset CreatedAt { get; set; } = DateTimeOffset.Now;

		/// <summary>
		/// Nullable, unlike CreatedAt, so it stays empty until a value is assigned.
		/// </summary>
		public DateTime? At { get; set; }
		public string Rrn { get; set; }
		public int Attempt { get; set; }

		/// <summary>
		/// Type and State are enums, so both default to their zero member until set.
		/// </summary>
		public PosTransactionType Type { get; set; }
		public PosTransactionState State { get; set; }

		// Other

		public Guid PosDeviceId { get; set; }
		public string CheckNumber { get; set; }
		public string OriginalCheckNumber { get; set; }
		public string OriginalRrn { get; set; }
		public string TerminalId { get; set; }
		public string AuthorizeCode { get; set; }
		public int? CurrencyNumber { get; set; }
		public string BankName { get; set; }
		public string PaymentSystem { get; set; }
		public string MerchId { get; set; }
		public string CardNumber { get; set; }
		public bool SignatureRequired { get; set; }
		public string CardName { get; set; }
		public string SessionNumber { get; set; }
		public Guid? OperationId { get; set; }
		public decimal Amount { get; set; }
		public decimal Commision { get; set; }
		/// <summary>
		/// Marked Obsolete, so any use of it is flagged at build time.
		/// </summary>
		[Obsolete]
		public int? OriginDeviceId { get; set; }
		public int? DeviceId { get; set; }
		/// <summary>
		/// ReceiptId is nullable, so a transaction can exist without a receipt;
		/// Receipt.PosTransaction is the reference in the other direction.
		/// </summary>
		public int? ReceiptId { get; set; }
		public Receipt Receipt { get; set; }
	#endregion
}
