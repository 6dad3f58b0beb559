// Stand-in for the OpenID Connect sign-in server at the booking server's address, a sign-in service that
// isn't rebuilt: any login name is signed in. Authorization code with PKCE (S256) and refresh tokens;
// the id token is signed RS256 with a key made at the start, whose public part is the key set.
using System.Collections.Concurrent;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;

namespace Ralsafen.Stubs.Hosts;

public sealed class SignInServer
{
    private record Grant(string ClientId, string Login, string? RedirectUri, string? CodeChallenge, string? Nonce);

    private readonly RsaSecurityKey _key = new(RSA.Create(2048)) { KeyId = "stand-in" };
    private readonly ConcurrentDictionary<string, Grant> _codes = new(), _refreshTokens = new(), _accessTokens = new();
    private readonly ConcurrentDictionary<string, int> _subjects = new();
    private int _lastSubject;

    public static void Map(WebApplication app)
    {
        var server = new SignInServer();
        app.MapGet(".well-known/openid-configuration", (HttpRequest request) =>
        {
            var issuer = Issuer(request);
            return Results.Json(new Dictionary<string, object>
            {
                ["issuer"] = issuer,
                ["jwks_uri"] = $"{issuer}/.well-known/jwks",
                ["authorization_endpoint"] = $"{issuer}/connect/authorize",
                ["token_endpoint"] = $"{issuer}/connect/token",
                ["userinfo_endpoint"] = $"{issuer}/connect/userinfo",
                ["response_types_supported"] = new[] { "code" },
                ["grant_types_supported"] = new[] { "authorization_code", "refresh_token" },
                ["code_challenge_methods_supported"] = new[] { "S256" },
                ["subject_types_supported"] = new[] { "public" },
                ["id_token_signing_alg_values_supported"] = new[] { SecurityAlgorithms.RsaSha256 },
                ["scopes_supported"] = new[] { "openid", "profile", "offline_access" },
                ["token_endpoint_auth_methods_supported"] = new[] { "none" },
            });
        });
        app.MapGet(".well-known/jwks", () =>
        {
            var key = server._key.Rsa.ExportParameters(false);
            return Results.Json(new
            {
                keys = new[]
                {
                    new { kty = "RSA", use = "sig", alg = SecurityAlgorithms.RsaSha256, kid = server._key.KeyId, n = Base64UrlEncoder.Encode(key.Modulus), e = Base64UrlEncoder.Encode(key.Exponent) },
                },
            });
        });
        app.MapGet("connect/authorize", () => Page(null));
        app.MapPost("connect/authorize", async (HttpRequest request) =>
        {
            var login = (await request.ReadFormAsync())["login"].ToString().Trim();
            if (login.Length == 0)
                return Page("Enter a login.");
            var query = request.Query;
            var code = NewToken();
            // The client_id and redirect_uri from the query are taken as given. An OpenID Connect
            // server checks them against its registered clients before it issues a code.
            server._codes[code] = new Grant(query["client_id"]!, login, query["redirect_uri"], query["code_challenge"], query["nonce"]);
            return Results.Redirect(QueryHelpers.AddQueryString(query["redirect_uri"]!, new Dictionary<string, string?> { ["code"] = code, ["state"] = query["state"] }));
        });
        app.MapPost("connect/token", async (HttpRequest request) =>
        {
            var form = await request.ReadFormAsync();
            Grant? grant = null;
            if (form["grant_type"] == "authorization_code" && server._codes.TryRemove(form["code"].ToString(), out var byCode)
                && byCode.RedirectUri == form["redirect_uri"] && byCode.CodeChallenge == Challenge(form["code_verifier"].ToString()))
                grant = byCode;
            else if (form["grant_type"] == "refresh_token" && server._refreshTokens.TryRemove(form["refresh_token"].ToString(), out var byRefresh))
                grant = byRefresh with { Nonce = null };
            if (grant is null)
                return Results.Json(new { error = "invalid_grant" }, statusCode: 400);

            var accessToken = NewToken();
            var refreshToken = NewToken();
            // Access tokens are kept until the process ends, so userinfo accepts them past the
            // advertised 3600 seconds, whereas a standard OpenID Connect server lets them expire.
            server._accessTokens[accessToken] = grant;
            server._refreshTokens[refreshToken] = grant;
            var claims = server.Claims(grant);
            if (grant.Nonce is { Length: > 0 } nonce)
                claims["nonce"] = nonce;
            var idToken = new JsonWebTokenHandler().CreateToken(new SecurityTokenDescriptor
            {
                Issuer = Issuer(request),
                Audience = grant.ClientId,
                Claims = claims,
                IssuedAt = DateTime.UtcNow,
                Expires = DateTime.UtcNow.AddHours(1),
                SigningCredentials = new SigningCredentials(server._key, SecurityAlgorithms.RsaSha256),
            });
            return Results.Json(new Dictionary<string, object>
            {
                ["access_token"] = accessToken,
                ["token_type"] = "Bearer",
                ["expires_in"] = 3600,
                ["refresh_token"] = refreshToken,
                ["id_token"] = idToken,
            });
        });
        app.MapGet("connect/userinfo", (HttpRequest request) =>
            request.Headers.Authorization.ToString() is var header && header.StartsWith("Bearer ")
            && server._accessTokens.TryGetValue(header["Bearer ".Length..], out var grant)
                ? Results.Json(server.Claims(grant))
                : Results.Unauthorized());
    }

    /// <summary>
    /// Subject numbers live only in memory and are handed out in the order logins first appear, so
    /// after a restart the same login can get a different sub; OpenID Connect requires a user's sub
    /// to stay the same.
    /// </summary>
    private Dictionary<string, object> Claims(Grant grant) => new()
    {
        ["sub"] = _subjects.GetOrAdd(grant.Login, _ => Interlocked.Increment(ref _lastSubject)).ToString(),
        ["preferred_username"] = grant.Login,
        ["name"] = grant.Login,
    };

    private static string Issuer(HttpRequest request) => $"{request.Scheme}://{request.Host}";

    private static string NewToken() => Base64UrlEncoder.Encode(RandomNumberGenerator.GetBytes(32));

    private static string Challenge(string verifier) => Base64UrlEncoder.Encode(SHA256.HashData(Encoding.ASCII.GetBytes(verifier)));

    /// <summary>
    /// The sign-in form; it posts back to the same address, so the request's parameters stay in the
    /// query string.
    /// </summary>
    private static IResult Page(string? message) => Results.Content($"""
        <!DOCTYPE html>
        <html><body>
        <h1>Sign in</h1>
        <p>{WebUtility.HtmlEncode(message)}</p>
        <form method="post"><label>Login <input name="login" autofocus></label> <button type="submit">Sign in</button></form>
        </body></html>
        """, "text/html");
}
