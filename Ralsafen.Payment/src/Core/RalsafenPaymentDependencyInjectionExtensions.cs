/*
 * Registers the payment core services in one call. ApplicationContext and IPosProviderAccessor are
 * singletons, so one instance is shared by every consumer. The other services are transient and
 * built anew on each resolve. GambitHttpClient is registered as a typed HTTP client.
 */
using Ralsafen.Payment.Core.Application;
using Ralsafen.Payment.Core.Application.Context;
using Ralsafen.Payment.Core.Application.HttpClients;
using Ralsafen.Payment.Core.Application.Modules.PosTerminalHost;
using Ralsafen.Payment.Core.Application.Modules.PosTransactions;
using Ralsafen.Payment.Core.Application.Modules.Reports;
using Ralsafen.Payment.Core.Application.Modules.Settings;
using Ralsafen.Payment.Core.Application.PosProviders;
using Ralsafen.Payment.Core.Application.Queries.Devices;
using Ralsafen.Payment.Core.Application.Services.Login;
using Ralsafen.Payment.Core.Application.Services.Order;
using Ralsafen.Payment.Core.Application.Services.Receipts;
using Ralsafen.Payment.Core.Application.Services.Vchasno.ReceiptFactory;
using Microsoft.Extensions.DependencyInjection;

namespace Ralsafen.Payment.Core;

/// <summary>
/// Регистрация в DI контейнере
/// </summary>
public static class RalsafenPaymentDependencyInjectionExtensions
{
    /// <summary>
    /// Добавить в DI сервис обработки оплат банковской картой
    /// </summary>
    public static IServiceCollection AddRalsafenPayment(this IServiceCollection services)
    {
        // One instance for the app's lifetime; anything it holds is shared across all services
        // that resolve it.
        services.AddSingleton<ApplicationContext>();
        // Transient: each resolve creates a new instance, so none of these keep state between
        // uses.
        services.AddTransient<IReportQueryService, ReportQueryService>();
        services.AddTransient<IDevicesCommandService, DevicesCommandService>();
        services.AddTransient<IDevicesQueryService, DevicesQueryService>();
        services.AddTransient<ISettingQueryService, SettingQueryService>();
        services.AddTransient<IPosTransactionsCommandService, PosTransactionsCommandService>();
        services.AddTransient<IPosTerminalHostService, PosTerminalHostService>();
        services.AddTransient<IPosTerminalCommands, PosTerminalCommands>();
        services.AddTransient<ISettingsCommandService, SettingsCommandService>();
        services.AddTransient<IVchasnoReceiptFactory, VchasnoReceiptFactory>();
        services.AddTransient<IPaymentHubFactory, PaymentHubFactory>();
        services.AddTransient<IOrderService, OrderService>();
        services.AddTransient<IReceiptsService, ReceiptsService>();
        // A singleton keeps whatever it received in its constructor for the app's lifetime.
        services.AddSingleton<IPosProviderAccessor, PosProviderAccessor>();
        // The typed client is created through the HTTP client factory; handlers are recycled after
        // one minute instead of the default lifetime.
        services.AddHttpClient<GambitHttpClient>().SetHandlerLifetime(TimeSpan.FromMinutes(1));
        // Returns the same collection so calls can be chained.
        return services;
    }
}
