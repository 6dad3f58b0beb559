// Part of the stand-ins of stubs/Hosts: the web server each stand-in server runs on.
namespace Ralsafen.Stubs.Hosts;

public static class StandInWebApp
{
    /// <summary>
    /// A web application listening on the given URL (port 0 picks a free port; Urls tells it after
    /// the start).
    /// </summary>
    public static WebApplicationBuilder CreateBuilder(string url)
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.WebHost.UseUrls(url);
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        return builder;
    }
}
