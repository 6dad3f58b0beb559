using System.Security.Claims;
using IdentityModel.OidcClient;
using IdentityModel.OidcClient.Browser;
using Ralsafen.Payment.Core.Application.Context;
using Ralsafen.Payment.Core.Application.Services.Login;
using Ralsafen.Payment.Data.DataAccess.UserStore;
using Ralsafen.Payment.Data.Entities;

namespace Ralsafen.Pay.Services.Login;

/// <summary>
/// Signs in through OpenID Connect at the configured host, in the embedded browser; the user and their
/// tokens are kept through the user store.
/// </summary>
public class LoginService(ApplicationContext context, IUserStore userStore, IBrowser browser) : ILoginService
{
    public const string ClientId = "Ralsafen.Pay";

    private OidcClient Client() => new(new OidcClientOptions
    {
        Authority = context.Configuration!.Host!.ToString(),
        ClientId = ClientId,
        Scope = "openid profile offline_access",
        RedirectUri = new Uri(context.Configuration.Host, "signin-callback").ToString(),
        Browser = browser,
        // The id token comes straight from the token endpoint (code flow), and no validator package is served.
        Policy = new Policy { RequireIdentityTokenSignature = false },
    });

    /// <summary>
    /// Without forceLogin a signed-in user whose token is still valid is kept; null when the sign-in
    /// fails or is cancelled.
    /// </summary>
    public async Task<User> LoginAsync(bool forceLogin)
    {
        if (!forceLogin && context.User is { } current && current.AccessTokenExpiration > DateTimeOffset.Now)
            return current;

        var result = await Client().LoginAsync(new LoginRequest());
        if (result.IsError)
            return null!;

        var subject = result.User.FindFirst("sub")?.Value;
        var login = result.User.FindFirst("preferred_username")?.Value ?? subject ?? "";
        var user = await userStore.GetUserAsync(login);
        var isNew = user is null;
        user ??= new User { Login = login };
        user.Name = result.User.FindFirst(ClaimTypes.Name)?.Value ?? result.User.FindFirst("name")?.Value ?? login;
        user.ExternalUserId = int.TryParse(subject, out var id) ? id : 0;
        user.AccessToken = result.AccessToken;
        user.RefreshToken = result.RefreshToken;
        user.AccessTokenExpiration = result.AccessTokenExpiration;
        user.LastLogin = DateTimeOffset.Now;
        if (isNew)
            await userStore.CreateAsync(user);
        else
            await userStore.UpdateAsync(user);
        return user;
    }

    /// <summary>
    /// Renews the user's tokens by the refresh token and gives the new access token, or null.
    /// </summary>
    public async Task<string> GetRefreshTokenAsync(User user)
    {
        var result = await Client().RefreshTokenAsync(user.RefreshToken);
        if (result.IsError)
            return null!;
        user.AccessToken = result.AccessToken;
        user.RefreshToken = result.RefreshToken;
        user.AccessTokenExpiration = result.AccessTokenExpiration;
        await userStore.UpdateAsync(user);
        return result.AccessToken;
    }
}
