// Starts every stand-in of the program's outside world on this machine, each on the port its setting
// gives (appsettings.json, section StandIns).
using Ralsafen.Stubs.Hosts;

var settings = new ConfigurationBuilder()
    .AddJsonFile(Path.Combine(AppContext.BaseDirectory, "appsettings.json"))
    .AddCommandLine(args)
    .Build()
    .GetSection("StandIns");

using var stop = new CancellationTokenSource();
Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.Cancel(); };

var transactionSystem = new TransactionSystemTerminal(settings["TransactionSystem:Host"]!, settings.GetValue<int>("TransactionSystem:Port"));
var privat24 = new Privat24Terminal(settings.GetValue<int>("Privat24Port"));
Console.WriteLine($"TransactionSystem terminal connects to {settings["TransactionSystem:Host"]}:{settings["TransactionSystem:Port"]}");
Console.WriteLine($"Privat24 terminal listens on 127.0.0.1:{settings["Privat24Port"]}");

var dalsanor = DalsanorService.Create(settings["Dalsanor:Url"]!, settings["Dalsanor:Name"]!, settings["Dalsanor:Password"]!);
Console.WriteLine($"Dalsanor service listens on {settings["Dalsanor:Url"]}");
var vchasno = VchasnoRegister.Create(settings["Vchasno:Url"]!, settings["Vchasno:Token"]!);
Console.WriteLine($"Vchasno register listens on {settings["Vchasno:Url"]}");
var booking = BookingServer.Create(settings["BookingServerUrl"]!);
Console.WriteLine($"Booking server listens on {settings["BookingServerUrl"]}");

await Task.WhenAll(booking.RunAsync(stop.Token), vchasno.RunAsync(stop.Token), transactionSystem.RunAsync(stop.Token), privat24.RunAsync(stop.Token), dalsanor.RunAsync(stop.Token));
