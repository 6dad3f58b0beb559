/*
 * Stores a host address and language, and derives a client name from the first label of the host
 * name.
 */
namespace Ralsafen.Payment.Data.Entities;

public class Configuration
{
    public int Id { get; set; }

    public Uri? Host { get; set; }
    
    public string? Language { get; set; }

    public string? ClientName => TryGetClient();

    private string? TryGetClient()
    {
        var hostName = Host?.DnsSafeHost.Split('.')[0];
        // For example, "shop.example.com" gives "shop", "localhost" gives "dev", and a null Host
        // gives null.
        return hostName == "localhost" ? "dev" : hostName;
    }
}
