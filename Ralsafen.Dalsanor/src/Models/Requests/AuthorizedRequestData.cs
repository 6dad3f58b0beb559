/*
 * Adds an access token, serialized as access_token, to the base request body for calls made after
 * login.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Ralsafen.Dalsanor.Models.Requests
{
    public class AuthorizedRequestData : BaseDalsanorRequestData
    {
        public AuthorizedRequestData(string accessToken, DalsanorChecktype checktype) : base(checktype)
        {
            AccessToken = accessToken;
        }

        [JsonPropertyName("access_token")]
        public string AccessToken
        { get; init; }
    }
}
