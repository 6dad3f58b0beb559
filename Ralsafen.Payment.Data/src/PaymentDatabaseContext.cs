/*
 * Maps the program's entities to the SQLite database and sets their relations: a device can point
 * to a POS terminal device, and a receipt to its device, one POS transaction and its goods.
 * Payment and tax objects are stored as JSON text columns through source-generated serializer
 * contexts.
 */
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using Ralsafen.Payment.Data.Entities;
using Ralsafen.Payment.Data.JsonContexts;

namespace Ralsafen.Payment.Data;

/// <summary>
/// The program's SQLite database; the schema is made with EnsureCreated. Payments and tax codes are
/// stored as JSON.
/// </summary>
public class PaymentDatabaseContext(DbContextOptions<PaymentDatabaseContext> options) : DbContext(options)
{
    public DbSet<User> Users => Set<User>();
    public DbSet<Configuration> Configurations => Set<Configuration>();
    public DbSet<Device> Devices => Set<Device>();
    public DbSet<Receipt> Receipts => Set<Receipt>();
    public DbSet<PosTransaction> PosTransactions => Set<PosTransaction>();

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        // Seeds configuration row Id 1, which EnsureCreated inserts when it creates the database.
        modelBuilder.Entity<Configuration>().HasData(new Configuration { Id = 1 });

        // Deleting a terminal device sets PosTerminalId to null on the devices linked to it
        // instead of deleting them.
        modelBuilder.Entity<Device>()
            .HasOne(x => x.PosTerminal).WithMany().HasForeignKey(x => x.PosTerminalId).OnDelete(DeleteBehavior.SetNull);

        modelBuilder.Entity<Receipt>(receipt =>
        {
            receipt.HasOne(x => x.Device).WithMany().HasForeignKey(x => x.DeviceId);
            // The key lives on PosTransaction, so deleting a receipt nulls that transaction's
            // ReceiptId and keeps the transaction.
            receipt.HasOne(x => x.PosTransaction).WithOne(x => x.Receipt).HasForeignKey<PosTransaction>(x => x.ReceiptId).OnDelete(DeleteBehavior.SetNull);
            receipt.HasMany(x => x.ReceiptGoods).WithOne(x => x.Receipt).HasForeignKey(x => x.ReceiptId);
            // Each payment is serialized whole to text on save and read back whole on load, so the
            // database sees only one text value.
            receipt.Property(x => x.Payment).HasConversion(
                x => JsonSerializer.Serialize(x, ReceiptPaymentJsonContext.Default.ReceiptPayment),
                x => JsonSerializer.Deserialize(x, ReceiptPaymentJsonContext.Default.ReceiptPayment));
        });

        modelBuilder.Entity<ReceiptGood>(good =>
        {
            good.Property(x => x.ReceiptPayment).HasConversion(
                x => JsonSerializer.Serialize(x, ReceiptPaymentJsonContext.Default.ReceiptPayment),
                x => JsonSerializer.Deserialize(x, ReceiptPaymentJsonContext.Default.ReceiptPayment));
            good.Property(x => x.Tax).HasConversion(
                x => JsonSerializer.Serialize(x, GoodTaxCodeJsonContext.Default.GoodTaxCode),
                x => JsonSerializer.Deserialize(x, GoodTaxCodeJsonContext.Default.GoodTaxCode));
        });
    }
}
