/*
 * Builds the login request body: name and password are serialized beside checkData, and the
 * constructor fixes the check type to Login.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Ralsafen.Dalsanor.Models.Requests
{
    public class LoginRequestData : BaseDalsanorRequestData
    {
        public LoginRequestData(string userName, string password) : base(DalsanorChecktype.Login)
        {
            Name = userName;
            Password = password;
        }

        [JsonPropertyName("name")]
        public string Name
        { get; init; }

        [JsonPropertyName("password")]
        public string Password
        { get; init; }
    }
}
