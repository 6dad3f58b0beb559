using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

using IdentityModel.OidcClient.Browser;

using Ralsafen.Pay.Properties;

using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;

namespace Ralsafen.Pay.Browser;

/// <summary>
/// Shows the sign-in page in its own window and WebView2 profile, and returns the first navigation
/// that matches the end URL.
/// </summary>
public class EmbeddedBrowser : IBrowser
{
    private BrowserOptions _options;

    public async Task<BrowserResult> InvokeAsync(BrowserOptions options, CancellationToken cancellationToken = default)
    {
        _options = options;

        using (var _semaphoreSlim = new SemaphoreSlim(0, 1))
        {
            // Starts as a user cancel, so closing the window before the redirect is reached
            // returns a cancel.
            var result = new BrowserResult
            {
                ResultType = BrowserResultType.UserCancel
            };

            var signinWindow = new Window
            {
                Width = 800,
                Height = 600,
                Title = Strings.Login,
                WindowStartupLocation = WindowStartupLocation.CenterScreen
            };

            // Closing the window is the only thing that releases the waiting call, whether the
            // user closes it or the redirect handler does.
            signinWindow.Closing += (s, e) =>
            {
                try
                {
                    // The semaphore's maximum count is one, so a second release throws, and that
                    // exception is swallowed here.
                    _semaphoreSlim.Release();
                }
                catch { }
                ;
            };

            var webView = new WebView2();
            {
                try
                {
                    // New environment must be created because signin window should not share cookies with client app browser
                    // Another approach to resolve shared cookies is to opt-out of sso
                    // Due to that client app based on regular IE-based web browser can still access some session info
                    // Because session cookies were not cleared
                    // But new token will no be retrieved
                    var environment = await CoreWebView2Environment.CreateAsync(
                        userDataFolder: GetWebViewUserData(),
                        options: new CoreWebView2EnvironmentOptions());

                    // listen to the RequestHandler's NavigationStarting event
                    webView.NavigationStarting += (s, e) =>
                    {
                        // The redirect is cancelled before it loads, and the full URL is handed
                        // back for the client to parse.
                        if (IsBrowserNavigatingToRedirectUri(new Uri(e.Uri)))
                        {
                            // if we encountered the redirect url we signal to stop and return the url as the result
                            e.Cancel = true;

                            result =
                                new BrowserResult
                                {
                                    ResultType = BrowserResultType.Success,
                                    Response = new Uri(e.Uri).AbsoluteUri
                                };

                            signinWindow.Close();
                        }
                    };

                    signinWindow.Content = webView;
                    signinWindow.Show();

                    // Showing the window before core initialisation gives the control a live host
                    // to attach to.
                    await webView.EnsureCoreWebView2Async(environment);

                    // Clears any cookies left in the separate user data folder, so every sign-in
                    // starts without a session.
                    webView.CoreWebView2.CookieManager.DeleteAllCookies();
                    webView.CoreWebView2.Navigate(_options.StartUrl);

                    // Waits here until the window closes. The cancellation token is not observed
                    // while waiting.
                    await _semaphoreSlim.WaitAsync();

                    return result;
                }
                finally
                {
                    webView?.Dispose();
                }
            }
        }
    }
    /// <summary>
    /// A fixed folder under local application data, so it is kept apart from any other browser
    /// profile.
    /// </summary>
    private static string GetWebViewUserData()
    {
        string path =
            Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create),
                "Ralsafen",
                "WebView",
                "UserData");

        return path;
    }

    bool IsBrowserNavigatingToRedirectUri(Uri uri)
    {
        if (_options == null)
            return true;

        // This is an ordinal-prefix check, so any URL that begins with the end URL counts as the
        // redirect.
        return uri.AbsoluteUri.StartsWith(_options.EndUrl);
    }
}
