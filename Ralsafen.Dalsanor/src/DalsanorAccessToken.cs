/*
 * Wraps the token string that the client's authorized calls copy into each request body.
 */
namespace Ralsafen.Dalsanor;
public class DalsanorAccessToken
{
    public string Token { get; }

    public DalsanorAccessToken(string token) => Token = token;
}
