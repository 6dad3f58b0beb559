/*
 * Declares a disposable factory that builds Vchasno providers on demand, and sync services that
 * receive a database context factory and a Gambit HTTP client.
 */
using Ralsafen.Payment.Core.Application.HttpClients;
using Microsoft.EntityFrameworkCore;
using Ralsafen.Payment.Data;
using System;

namespace Ralsafen.Payment.Core.Application.Services.Vchasno
{
    public interface IVchasnoProviderFactory : IDisposable
    {
        IVchasnoProvider Create();
        IVchasnoSyncService CreateSyncService(IDbContextFactory<PaymentDatabaseContext> factory, GambitHttpClient gambitHttpClient);
    }
}
