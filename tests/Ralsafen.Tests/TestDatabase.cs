/*
 * Creates the schema in a new SQLite file when constructed, hands out contexts for it through
 * Factory, and deletes the file on Dispose.
 */
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Ralsafen.Payment.Data;

namespace Ralsafen.Tests;

/// <summary>
/// A SQLite database file of the test's own, created as the program creates it (EnsureCreated).
/// </summary>
public sealed class TestDatabase : IDisposable
{
    /// <summary>
    /// A GUID in N format keeps test runs that overlap in time from sharing a file.
    /// </summary>
    private readonly string _path = Path.Combine(Path.GetTempPath(), $"ralsafen-{Guid.NewGuid():N}.db");

    public TestDatabase()
    {
        Factory = new ServiceCollection()
            .AddDbContextFactory<PaymentDatabaseContext>(o => o.UseSqlite($"Data Source={_path}"))
            .BuildServiceProvider()
            .GetRequiredService<IDbContextFactory<PaymentDatabaseContext>>();
        using var context = Factory.CreateDbContext();
        context.Database.EnsureCreated();
    }

    public IDbContextFactory<PaymentDatabaseContext> Factory { get; }

    public void Dispose()
    {
        // Pooled connections can keep the file open, so the pools are cleared before the delete.
        SqliteConnection.ClearAllPools();
        File.Delete(_path);
    }
}
