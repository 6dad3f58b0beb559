using IdentityModel.OidcClient.Browser;
using Ralsafen.Pay.Services.Login;
using Ralsafen.Payment.Core.Application.Context;
using Ralsafen.Payment.Data.DataAccess.UserStore;
using Ralsafen.Payment.Data.Entities;
using Ralsafen.Stubs.Hosts;

namespace Ralsafen.Tests;

public class LoginTests
{
    [Fact]
    public async Task LoginServiceSignsInAtTheBookingServerAndRefusesAnEmptyLogin()
    {
        await using var core = new CoreServices();
        await using var booking = BookingServer.Create("http://127.0.0.1:0");
        await booking.StartAsync();
        var context = core.Get<ApplicationContext>();
        context.SetConfiguration(new Configuration { Id = 1, Host = new Uri(booking.Urls.First()) });
        var store = new DefaultUserStore(core.Factory);
        // The login is given to the browser, not to LoginService; the service opens the browser,
        // which submits this value on the form.
        var browser = new FormBrowser { Login = "ivanova" };

        var user = await new LoginService(context, store, browser).LoginAsync(forceLogin: true);
        var stored = await store.GetUserAsync("ivanova");
        Assert.NotNull(stored);
        Assert.True(stored.ExternalUserId > 0);
        Assert.Equal((user.AccessToken, user.RefreshToken), (stored.AccessToken, stored.RefreshToken));
        Assert.False(string.IsNullOrEmpty(stored.AccessToken) || string.IsNullOrEmpty(stored.RefreshToken));

        browser.Login = "";
        // With an empty login the sign-in fails and LoginService returns null instead of a user.
        Assert.Null(await new LoginService(context, store, browser).LoginAsync(forceLogin: true));
    }

    /// <summary>
    /// Does what the program's WebView2 window does: opens the start page, posts its form with a login
    /// and gives back the redirect to the end URL.
    /// </summary>
    private sealed class FormBrowser : IBrowser
    {
        public string Login { get; set; } = "";

        public async Task<BrowserResult> InvokeAsync(BrowserOptions options, CancellationToken cancellationToken = default)
        {
            // Redirects are not followed, so the Location header of the form post can be checked
            // against EndUrl.
            using var http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
            (await http.GetAsync(options.StartUrl, cancellationToken)).EnsureSuccessStatusCode();
            // The start page is fetched first, then the same URL receives the form post with a
            // single login field.
            var response = await http.PostAsync(options.StartUrl, new FormUrlEncodedContent([new("login", Login)]), cancellationToken);
            var location = response.Headers.Location?.ToString();
            // Anything but a redirect starting with EndUrl, a missing Location header included, is
            // reported as UnknownError.
            return location is not null && location.StartsWith(options.EndUrl)
                ? new BrowserResult { ResultType = BrowserResultType.Success, Response = location }
                : new BrowserResult { ResultType = BrowserResultType.UnknownError, Error = "The sign-in page did not redirect." };
        }
    }
}
