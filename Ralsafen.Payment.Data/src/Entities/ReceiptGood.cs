/*
 * Data record for one line item of a Receipt, linked back to it by ReceiptId.
 */
using Ralsafen.Payment.Data.Models;

namespace Ralsafen.Payment.Data.Entities;

public class ReceiptGood
{
	#region Properties
		// Key 
		public int Id { get; set; }
		public int ReceiptId { get; set; }
		public Receipt Receipt { get; set; }

		// Main
		public string Name { get; set; }
		public string Code { get; set; }
		/// <summary>
		/// Cost and Count are decimal, so fractional quantities such as 0.5 are allowed.
		/// </summary>
		public decimal Cost { get; set; }
		public GoodTaxCode Tax { get; set; }
		public decimal Count { get; set; }

		// Other
		public int? SalepackId { get; set; }
		public string Barcode { get; set; }
		public string Uktzed { get; set; }
		public decimal Discount {get; set;}

		public ReceiptPayment ReceiptPayment { get; set; }

	#endregion

}
