/*
 * Abstracts the Privat24 link: start it, exchange one transaction message for a result, interrupt
 * it, and check the device; TcpTransportProvider implements it over TCP.
 */
namespace Ralsafen.POS.Privat24.Tcp;

public interface ITransportProvider : IDisposable
{
    public bool IsConnected { get; }
    public ValueTask StartAsync(CancellationToken cancellationToken = default);

    public ValueTask InterruptAsync();
        
    public ValueTask<Privat24TransactionMessageResult> ExecuteAsync(Privat24TransactionMessage data,
        CancellationToken cancellationToken = default);

    public ValueTask<bool> CheckDeviceAsync();
}
