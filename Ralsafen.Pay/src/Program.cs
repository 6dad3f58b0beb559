/*
 * Sets up daily file logging under the user's local application data folder, builds the host with
 * every service and makes those services reachable through Ioc.Default before any window is built.
 * The database and the application context are prepared synchronously. The host then starts in the
 * background while the window runs. After the window closes, a start still in progress is
 * cancelled and awaited, the host is stopped and the logs are flushed.
 */
using System.IO;
using System.Windows;
using CommunityToolkit.Mvvm.DependencyInjection;
using IdentityModel.OidcClient.Browser;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Notification.Wpf;
using Ralsafen.Pay.Browser;
using Ralsafen.Pay.Services.HostedServices;
using Ralsafen.Pay.Services.HostedServices.PosHost;
using Ralsafen.Pay.Services.Login;
using Ralsafen.Pay.Services.Navigator;
using Ralsafen.Pay.Services.Notifications;
using Ralsafen.Pay.Services.Provider;
using Ralsafen.Pay.Services.Validators;
using Ralsafen.Pay.ViewModels;
using Ralsafen.Payment.Core;
using Ralsafen.Payment.Core.Application.Context;
using Ralsafen.Payment.Core.Application.Driver;
using Ralsafen.Payment.Core.Application.Modules.NotificationHub;
using Ralsafen.Payment.Core.Application.Services.Login;
using Ralsafen.Payment.Data;
using Ralsafen.Payment.Data.DataAccess.UserStore;
using Ralsafen.POS;
using Ralsafen.Stubs.Artsoft;
using Serilog;

namespace Ralsafen.Pay;

public static class Program
{
    /// <summary>
    /// Builds the host, loads the application context, starts the host off the UI thread (the POS host
    /// waits there for a sign-in), runs the window and stops the host once the window closes.
    /// </summary>
    [STAThread]
    public static void Main(string[] args)
    {
        // The Create option makes GetFolderPath create the local application data folder if it is
        // absent. CreateDirectory then adds the program's own folder and does nothing if it
        // already exists.
        var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "Ralsafen");
        Directory.CreateDirectory(folder);
        // With a daily rolling interval Serilog puts the date into the file name, so the logs
        // subfolder gets one file per day.
        Log.Logger = new LoggerConfiguration()
            .WriteTo.File(Path.Combine(folder, "logs", "ralsafen-.log"), rollingInterval: RollingInterval.Day)
            .CreateLogger();

        using var host = Host.CreateDefaultBuilder(args)
            .UseSerilog()
            .ConfigureServices(services => services
                .AddRalsafenPayment()
                .AddDbContextFactory<PaymentDatabaseContext>(o => o.UseSqlite($"Data Source={Path.Combine(folder, "payment.db")}"))
                .AddHttpClient()
                .AddTerminalFactory()
                .AddSingleton<IArtsoftProviderFactory, ArtsoftProviderFactory>()
                .AddSingleton<INotificationHubProvider, NotificationHubProvider>()
                .AddSingleton<INotificationManager, NotificationManager>()
                .AddSingleton<IProviderFactory, ProviderFactory>()
                .AddSingleton<PaymentJobAccessor>()
                .AddSingleton<PosTerminalOperationBroker>()
                .AddTransient<DeviceConnectionValidator>()
                .AddSingleton<RootNavigatorService>()
                .AddTransient<ILoginService, LoginService>()
                .AddTransient<IUserStore, DefaultUserStore>()
                .AddTransient<IBrowser, EmbeddedBrowser>()
                .AddSingleton<MainWindowViewModel>()
                .AddSingleton<NotificationListViewModel>()
                .AddTransient<HomeViewModel>()
                .AddTransient<DevicesViewModel>()
                .AddTransient<HistoryViewModel>()
                .AddTransient<SettingsViewModel>()
                .AddHostedService<PaymentHostedService>()
                .AddHostedService<PosTerminalHostedService>())
            .Build();

        // This must come before any window is created, because MainWindow and the views resolve
        // their view models through Ioc.Default.
        Ioc.Default.ConfigureServices(host.Services);
        // EnsureCreated builds the schema, with its seeded configuration row, only when the
        // database is new; an existing database is left as it is.
        using (var database = host.Services.GetRequiredService<IDbContextFactory<PaymentDatabaseContext>>().CreateDbContext())
            database.Database.EnsureCreated();
        // Blocks until the context has loaded, so the first window reads a loaded context.
        host.Services.GetRequiredService<ApplicationContext>().LoadAsync().GetAwaiter().GetResult();

        using var starting = new CancellationTokenSource();
        // Task.Run keeps host start-up, which can wait, off the UI thread so the window can open
        // in the meantime.
        var started = Task.Run(() => host.StartAsync(starting.Token));

        // With this mode, Run returns as soon as the main window closes.
        var app = new App { ShutdownMode = ShutdownMode.OnMainWindowClose };
        app.Run(new MainWindow());

        // Cancelling lets a start that is still waiting end once the window is gone. The
        // OperationCanceledException this can raise is expected and swallowed below.
        starting.Cancel();
        try
        {
            started.GetAwaiter().GetResult();
        }
        catch (OperationCanceledException)
        {
        }
        host.StopAsync().GetAwaiter().GetResult();
        Log.CloseAndFlush();
    }
}
