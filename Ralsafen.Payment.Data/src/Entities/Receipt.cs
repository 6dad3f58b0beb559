/*
 * Data record for one receipt, holding its sync status, type and payment, fiscal identifiers, the
 * device it was issued on, its line items and an optional POS transaction.
 */
using System;
using System.Collections.Generic;
using Ralsafen.Payment.Data.Models;

namespace Ralsafen.Payment.Data.Entities;

public class Receipt
{
	#region Properties
		// Key :
		public int Id { get; set; }

		// Main :
		public DateTimeOffset CreatedAt { get; set; } = DateTimeOffset.Now;
		public ReceiptSyncStatus Status { get; set; }
		public string CreatedBy { get; set; }
		public int CreatedById { get; set; }
		public bool IsReturn { get; set; }
		public ReceiptType ReceiptType { get; set; }
			public ReceiptPayment Payment { get; set; } 

		// Other :
		public int? PatientId { get; set; }
		/// <summary>
		/// VchasnoId and DalsanorReceiptNumber apply only to receipts sent through those printer
		/// families.
		/// </summary>
		public string VchasnoId { get; set; }
		public string Email { get; set; }
		public string Tag { get; set; }
		public string CheckUrl { get; set; }
		public string FiscalNumber { get; set; }
		public string DalsanorReceiptNumber { get; set; }
		public string DeviceSerialNumber { get; set; }
		public int? ContractorId { get; set; } // Affilate user ID

		/// <summary>
		/// Non-nullable, unlike PosTransaction.DeviceId, so every receipt carries a device id,
		/// which is 0 if none is assigned.
		/// </summary>
		public int DeviceId { get; set; }
			public Entities.Device Device { get; set; }
		public string Name { get; set; }
		public double? ServiceReceiptSum { get; set; }
		public Guid? OperationId { get; set; }
		public int CheckId { get; set; }
		public int? BookingId { get; set; }
		/// <summary>
		/// Has no initializer, so it is null on a new Receipt until assigned and must be checked
		/// before it is enumerated.
		/// </summary>
		public List<ReceiptGood> ReceiptGoods { get; set; }

		/// <summary>
		/// Pairs with PosTransaction.Receipt and ReceiptId, so both ends of the link have to be
		/// kept consistent.
		/// </summary>
		public PosTransaction PosTransaction { get; set; }
	#endregion
}
